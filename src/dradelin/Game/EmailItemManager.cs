/*
 * Loads a pool of e-mails from Emails.json in StreamingAssets during Awake and hands them out at
 * random. Each GlobalGenerateEmail call draws one e-mail and removes it from the pool so it is not
 * drawn again. The call appends the e-mail to emailCollection, copies its fields into the public
 * mail fields for display and sets printNotification. If the file is missing, the pool stays null,
 * generation does nothing and the unload handler is never registered.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

using dradelin.Core;

namespace dradelin.Game
{
    /// <summary>
    /// Handle all e-mail, simmilar to DialogueManager.
    /// </summary>
    [AddComponentMenu("xlDev/Managers/EmailItemManager")]
    public class EmailItemManager : Singleton<EmailItemManager>
    {
        public bool printNotification;
        public string mailFrom;
        public string mailTo;
        public string mailSubject;
        public string mailBody;

        private PossibleEmailList possibleEmailList;
        private Email defaultMail;

        private List<Email> emailCollection = default(List<Email>);

        protected override void Awake()
        {
            base.Awake();

            // Assigned on the singleton instance so the static GlobalGenerateEmail can append to
            // it.
            Singleton<EmailItemManager>.instance.emailCollection = new List<Email>();

            string filePath = Application.streamingAssetsPath + "/Emails.json";
            filePath.Replace("/", "\\");

            defaultMail = new Email();

            if (File.Exists(filePath))
            {
                // Read the json from file into a string
                using (StreamReader streamReader = new StreamReader(filePath, Encoding.Default))
                {
                    var json = streamReader.ReadToEnd();
                    // JsonUtility maps the top-level JSON object onto PossibleEmailList, so the
                    // e-mail array must sit under a key named Email and each entry's keys must
                    // match the Email field names.
                    Singleton<EmailItemManager>.instance.possibleEmailList = JsonUtility.FromJson<PossibleEmailList>(json);
                }
            }
            else
            {
                Debug.LogWarning("FILE NOT FOUND : " + filePath);
                // Returning here skips the GameUnloading subscription; the unsubscribe in
                // OnDestroy is then a no-op for a handler that was never added.
                return;
            }

            // Add the Handle method to the GameEvents.GameUnloading event
            GameEvents.GameUnloading += HandleGameUnload;
        }

        /// <summary>
        /// Framework destruction.
        /// </summary>
        protected override void OnDestroy()
        {
            // Remove the Handle method from the GameEvents.GameUnloading event
            GameEvents.GameUnloading -= HandleGameUnload;

            base.OnDestroy();
        }

        private void HandleGameUnload()
        {
            // KILL..
            Destroy(this);
        }

// --------------------------------------------------------------------

// generate Random Mail Text
        public static void GlobalGenerateEmail()
        {
            // An unloaded or empty pool leaves every mail field and printNotification unchanged.
            if (Singleton<EmailItemManager>.instance.possibleEmailList != null &&
                Singleton<EmailItemManager>.instance.possibleEmailList.Email.Count > 0)
            {
                Singleton<EmailItemManager>.instance.printNotification = true;
                if (Singleton<EmailItemManager>.instance.possibleEmailList == null) { return; }

                // Draws without replacement, so a pool of N e-mails is used up after N calls, and
                // any later call does nothing.
                Email m_email = Singleton<EmailItemManager>.instance.possibleEmailList.PickEmail();

                if (m_email != null)
                {
                    Singleton<EmailItemManager>.instance.emailCollection.Add(m_email);
                    Singleton<EmailItemManager>.instance.mailFrom = m_email.From;
                    Singleton<EmailItemManager>.instance.mailTo = m_email.To;
                    Singleton<EmailItemManager>.instance.mailSubject = m_email.Subject;
                    Singleton<EmailItemManager>.instance.mailBody = m_email.Body;
                }
                else
                {
                    Singleton<EmailItemManager>.instance.mailFrom = Singleton<EmailItemManager>.instance.defaultMail.From;
                    Singleton<EmailItemManager>.instance.mailTo = Singleton<EmailItemManager>.instance.defaultMail.To;
                    Singleton<EmailItemManager>.instance.mailSubject = Singleton<EmailItemManager>.instance.defaultMail.Subject;
                    Singleton<EmailItemManager>.instance.mailBody = Singleton<EmailItemManager>.instance.defaultMail.Body;
                }
            }
        }

        /// <summary>
        /// Instance wrapper for callers that hold the component rather than calling the static
        /// method.
        /// </summary>
        public void generateMailText()
        {
            GlobalGenerateEmail();
        }
    }

    [System.Serializable]
    public class PossibleEmailList
    {
        public List<Email> Email = new List<Email>();

        public PossibleEmailList()
        {
        }

        public Email PickEmail()
        {
            if (this.Email.Count != 0 && this.Email != null)
            {
                // The integer overload of Random.Range excludes its upper bound, so with 3 e-mails
                // the index is 0, 1 or 2.
                int rndEmailIndex = Random.Range(0, this.Email.Count);
                Email tagEmail = this.Email[rndEmailIndex];
                // Removing the drawn entry shrinks the loaded pool for the rest of this instance's
                // life; only loading the file again in Awake refills it.
                this.Email.Remove(tagEmail);

                return tagEmail;
            }
            return null;
        }
    }

    [System.Serializable]
    public class Email
    {
        /// <summary>
        /// These initialisers supply the placeholder values that defaultMail carries; Corpo is
        /// never copied into the manager's mail fields.
        /// </summary>
        public string From = "from@from.tag";
        public string To = "to@to.tag";
        public string Subject = "NO MAIL";
        public string Body = "There is no mail.";
        public string Corpo = "Unknown Corporation";
    }
}
