namespace dradelin.Game.Narrative
{
    /// <summary>
    /// A corporation of the story: CorpoFactory names it from the "Corpo" data, missions and NPCs
    /// hold it as client, target or employer.
    /// </summary>
    public class NarrativeCorpo
    {
        public string name = string.Empty;

        public NarrativeCorpo() { }

        public NarrativeCorpo(string corpoName)
        {
            name = corpoName;
        }
    }
}
