/*
 * Builds a GeneratedGame from DemoDialog.json in StreamingAssets. The file is parsed into GameInfo
 * with JsonUtility, Unity's Random is seeded, and the game is generated as TypeA and passed
 * through tagHandling. Awake does this on load with the seed stored under TempSeed in PlayerPrefs,
 * and GenerateFromSeed repeats it with a given seed. If the file is missing, nothing is built.
 */
using UnityEngine;
using System.IO;
using System.Text;

namespace dradelin.Game.Narrative
{
    [AddComponentMenu("xlDev/Narrative/MissionGenerator")]
    public class MissionGenerator : MonoBehaviour {

        public GeneratedGame generatedGame;

        /// <summary>
        /// Overwritten with the StreamingAssets path before every read.
        /// </summary>
        private string path = "Assets\\Standard Assets\\DemoDialog.json";

        public GameInfo gameInfo { get; set; }

        public void Awake()
        {
            Generator();
        }

        public void Generator()
        {
            path = Application.streamingAssetsPath + "/DemoDialog.json";
            if (!File.Exists(path))
                return;

            using (StreamReader streamReader = new StreamReader(path, Encoding.Default))
            {
                string Json = streamReader.ReadToEnd();
                gameInfo = JsonUtility.FromJson<GameInfo>(Json);
            }

            if (gameInfo != null)
            {
                // GetInt returns 0 when the key is absent, so 0 is the seed in that case.
                int seed = PlayerPrefs.GetInt("TempSeed");
                // Seeding happens before generateGame, so any draws it makes from
                // UnityEngine.Random start from this seed.
                Random.seed = seed;

                generatedGame = new GeneratedGame();
                generatedGame.generateGame(gameInfo, "TypeA");
                generatedGame.tagHandling();
            }
        }

        public GeneratedGame GenerateFromSeed(int seed)
        {

            path = Application.streamingAssetsPath + "/DemoDialog.json";
            // Returns null when the file is missing.
            if (!File.Exists(path))
                return null;

            using (StreamReader streamReader = new StreamReader(path, Encoding.Default))
            {
                string Json = streamReader.ReadToEnd();
                gameInfo = JsonUtility.FromJson<GameInfo>(Json);
            }

            if (gameInfo != null)
            {
                Random.seed = seed;

                generatedGame = new GeneratedGame();
                generatedGame.generateGame(gameInfo, "TypeA");
                generatedGame.tagHandling();
            }

            // If parsing yields null, whatever generatedGame already held, such as the game built
            // in Awake, is returned.
            return generatedGame;
        }

    }
}
