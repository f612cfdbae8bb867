/*
 * Saves and loads a value of any type under Unity's persistent data folder as binary, XML or JSON,
 * chosen by a StorageMethod, and deletes the unnamed default files. Save and load build the path
 * the same way from the method and an optional file name, so a value can only be read back with
 * the same method and name it was written with. Both catch every exception and log a warning
 * instead of throwing; a failed load returns default(T).
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
namespace dradelin.Engine.Data
{
  public class DataStorage
  {
    private static readonly string SavingLocation = Application.persistentDataPath;
    
    public static void SaveToFile<T>(T dataToStore, StorageMethod method, string file = null)
    {
      string saveFile = string.Empty;
      if (!string.IsNullOrEmpty(file))
      {
          // The extension is the enum member name in lower case, e.g. file "save" with
          // StorageMethod.XML gives persistentDataPath + "/save.xml".
          saveFile = SavingLocation + "/" + file + "." + method.ToString().ToLower();
      }
      else
      {
          // With no name the extension is appended to the folder path itself, e.g.
          // persistentDataPath + ".json", so the file sits beside the folder rather than inside
          // it.
          saveFile = SavingLocation + "." + method.ToString().ToLower();
      }
 
      try
      {
        switch (method)
        {
          case StorageMethod.Binary:
            BinaryFormatter bformatter = new BinaryFormatter();
              // FileMode.Create overwrites any existing file of the same name.
              using (FileStream stream = new FileStream(saveFile, FileMode.Create, FileAccess.Write))
              {
                  bformatter.Serialize(stream, dataToStore);
                  stream.Close();
                  stream.Dispose();
              }
              break;
          case StorageMethod.XML:
            XmlSerializer xSerializer = new XmlSerializer(typeof(T));
              using (FileStream stream = new FileStream(saveFile, FileMode.Create, FileAccess.Write))
              {
                  xSerializer.Serialize(stream, dataToStore);
                  stream.Close();
                  stream.Dispose();
              }
              break;
          case StorageMethod.JSON:
            // The true argument asks JsonUtility for indented output.
            string json = JsonUtility.ToJson(dataToStore, true);
            File.WriteAllText(saveFile, json);
            break;
        }
      }
      catch(Exception e)
      {
        // The error is only logged, so callers cannot tell a failed save from a successful one.
        Debug.LogWarning("File writing error: " + e.Message);
      }
    }

    public static T LoadFromFile<T>(StorageMethod method, string file = null)
    {
      // Stays default(T), such as null for a class or 0 for an int, when the file is missing or
      // cannot be parsed.
      T dataToLoad = default(T);
      string loadFile = string.Empty;
      if (!string.IsNullOrEmpty(file))
      {
          loadFile = SavingLocation + "/" + file + "." + method.ToString().ToLower();
      }
      else
      {
          loadFile = SavingLocation + "." + method.ToString().ToLower();
      }
 
      try
      {
        switch (method)
        {
          case StorageMethod.Binary:
              using (Stream stream = new FileStream(loadFile, FileMode.Open, FileAccess.Read, FileShare.Read))
              {
                  BinaryFormatter bformatter = new BinaryFormatter();
                  dataToLoad = (T)bformatter.Deserialize(stream);
                  stream.Close();
                  stream.Dispose();
              }
            break;
          case StorageMethod.XML:
              using (FileStream stream = new FileStream(loadFile, FileMode.Open, FileAccess.Read, FileShare.Read))
              {
                  XmlSerializer xSerializer = new XmlSerializer(typeof(T));
                  XmlReaderSettings settings = new XmlReaderSettings();
                  // A null XmlResolver keeps the reader from fetching external entities or DTDs
                  // referenced by the file.
                  settings.XmlResolver = null;
                  using (XmlReader reader = XmlReader.Create(stream, settings))
                  {
                      dataToLoad = (T)xSerializer.Deserialize(reader);
                  }
                  stream.Close();
                  stream.Dispose();
              }
            break;
          case StorageMethod.JSON:
            string json = File.ReadAllText(loadFile);
            dataToLoad = JsonUtility.FromJson<T>(json);
            break;
        }
      }
      catch (Exception e)
      {
        Debug.LogWarning("File reading error: " + e.Message);
      }
      return dataToLoad;
    }

    public static void RemoveData()
    {
      // Each index from 0 to the member count minus 1 is cast to StorageMethod, so this matches
      // the members only when their values run consecutively from 0. Only the unnamed default
      // files are deleted; files saved under a name are left.
      for (int i = 0; i < System.Enum.GetNames(typeof(StorageMethod)).Length; i++)
      {
        string loadFile = SavingLocation + "." + ((StorageMethod)i).ToString().ToLower();
        try
        {
            File.Delete(loadFile);
        }
        catch (Exception e)
        {
            Debug.LogWarning(loadFile + " deleting error: " + e.Message);
        }
      }
    }
  }
}
