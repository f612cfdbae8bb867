using System;

namespace dradelin.Game.Narrative
{
    /// <summary>
    /// Opening line of the demo mission e-mail, one entry of the "EmailSalutation" array of
    /// DemoDialog.json.
    /// </summary>
    [Serializable]
    public class EmailSalutation
    {
        public string Text = string.Empty;
    }
}
