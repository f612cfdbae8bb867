/*
 * Mail notification and reader on the HUD, fed by an EmailItemManager on the GameController-tagged
 * object. Each frame Update polls the manager's printNotification flag, clears it and lights the
 * notification images. printMail opens the panel with the manager's current from, to, subject and
 * body, but only while a notification is lit. Countdown then closes the panel after 10 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using dradelin.Engine;
using dradelin.Engine.GUI;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// HUD element for activating email
	/// </summary>
	 
    [AddComponentMenu("xlDev/UI/HUD/HudMail")]
	public class HudMail : HUDElement
	{
        public GameObject mailPanel;

		public Text mailFromLabel;
		public Text mailToLabel;
		public Text mailSubjectLabel;
		public Text mailBodyLabel;

        public Image notificationPanel;
        public Image r1;

        private EmailItemManager emailMgr;
        /// <summary>
        /// Number of notifications consumed so far; Countdown compares it to tell whether a newer
        /// one arrived.
        /// </summary>
        private int notificationCount;
      
		protected void Start()
		{
            // This lookup runs even when the component then disables itself for a missing panel.
            emailMgr = GameObject.FindGameObjectWithTag("GameController").GetComponent<EmailItemManager>();
			if(mailPanel == null)
			{
				enabled = false;
				return;
			}
            mailPanel.SetActive(false);
		}
		
		protected void Update()
		{
			ActivateEmail ();
		}

		public void ActivateEmail(){

			if (emailMgr == null)
				return;

            if (emailMgr.printNotification)
            {
                // Clearing the flag counts each notification once, even though this check runs
                // every frame.
                emailMgr.printNotification = false;
                notificationCount++;
                if (notificationPanel != null)
                    notificationPanel.enabled = true;
                if (r1 != null)
                    r1.enabled = true;
            }
        }

        public void printMail()
        {
            // Mail opens only while a notification is lit, and opening it turns the notification
            // off, so each notification opens the panel once.
            if (!notificationPanel.enabled)
                return;

            if (mailPanel == null)
                return;

            if (notificationPanel != null)
                 notificationPanel.enabled = false;
            if (r1 != null)
              r1.enabled = false;

            // After 10 seconds the coroutine hides the mail panel, and the notification unless a newer one arrived; starting
            // it again runs a second, separate timer.
            StartCoroutine(Countdown());
            mailPanel.SetActive (true);
            if (mailFromLabel != null)
            {

                mailFromLabel.gameObject.SetActive(true);
                mailFromLabel.text = "From : " + emailMgr.mailFrom;
            }

            if (mailToLabel != null)
            {
                mailToLabel.gameObject.SetActive(true);
                mailToLabel.text = "To : " + emailMgr.mailTo;
            }

            if (mailSubjectLabel != null)
            {
                mailSubjectLabel.gameObject.SetActive(true);
                mailSubjectLabel.text = "Subject : " + emailMgr.mailSubject;
            }

            if (mailBodyLabel != null)
            {
                mailBodyLabel.gameObject.SetActive(true);
                mailBodyLabel.text = emailMgr.mailBody;
            }
        }

        public IEnumerator Countdown()
        {
            int shownCount = notificationCount;
            yield return new WaitForSeconds(10);

            // Example: opened at count 3, a new mail at second 4 makes the count 4, so at second
            // 10 the new notification stays lit while the panel still closes.
            if (shownCount == notificationCount)
            {
                if (notificationPanel != null)
                    notificationPanel.enabled = false;
                if (r1 != null)
                    r1.enabled = false;
            }
            if (mailPanel != null)
                 mailPanel.SetActive(false);
        }
    }
}
