/*
 * Fills the mail Text fields from MG.generatedGame at Start: sender from the mentor's first name
 * and name, recipient from the player's, a subject line, a body of salutation, body and closing
 * joined by newlines, and a thought text. Each unassigned Text is skipped; without MG nothing is
 * written.
 */
using UnityEngine;

using UnityEngine.UI;

namespace dradelin.Game.Narrative {
	[AddComponentMenu("xlDev/Narrative/MissionMailFiller")]
	public class MissionMailFiller : MonoBehaviour {

		public MissionGenerator MG;

		public Text mailFrom;
		public Text mailTo;
		public Text mailSubject;
		public Text mailBody;
		public Text mailTought;


		// Use this for initialization
		void Start () 
		{
			fillMail();
			
		}

		public void fillMail () 
		{
			if(MG == null){
				return;
			}
			if(mailFrom != null)
				mailFrom.text = "From : "+MG.generatedGame.mentor.FirstName +" "+MG.generatedGame.mentor.Name;
			if(mailTo != null)
				mailTo.text = "To : "+MG.generatedGame.player.FirstName +" "+MG.generatedGame.player.Name;
			if(mailSubject != null)
				mailSubject.text = "Subject : \n"+MG.generatedGame.emailSubject.Text;

			if(mailBody != null)
				mailBody.text = MG.generatedGame.emailSalutation.Text + "\n" + MG.generatedGame.emailBody.Text + "\n"+ MG.generatedGame.emailClosing.Text;

			if(mailTought != null)
				mailTought.text = MG.generatedGame.emailThought.Text;
		}
	}

}
