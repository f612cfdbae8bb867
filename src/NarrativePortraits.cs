/*
 * Maps NPC names to portrait textures through a serialized array of name and texture pairs, which
 * GetTextureFromName searches in order.
 */
using UnityEngine;

public class NarrativePortraits : MonoBehaviour {

    [System.Serializable]
    public class NPCData
    {
        public Texture texture;
        public string npcName= string.Empty;
    }
    public NPCData[] npcs;

    public Texture GetTextureFromName(string _name)
    {
        if (npcs == null || npcs.Length < 1) return null;

        foreach (NPCData npc in npcs)
        {
            if (npc == null) continue;

            // This is a substring test, so the first entry whose npcName appears anywhere inside
            // _name wins, and array order decides between overlapping names.
            if (_name.Contains(npc.npcName))
                return npc.texture;
        }

        return null;
    }

}
