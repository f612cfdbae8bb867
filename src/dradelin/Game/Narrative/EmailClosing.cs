using System;

namespace dradelin.Game.Narrative
{
    /// <summary>
    /// Closing line of the demo mission e-mail, one entry of the "EmailClosing" array of
    /// DemoDialog.json.
    /// </summary>
    [Serializable]
    public class EmailClosing
    {
        public string Text = string.Empty;
    }
}
