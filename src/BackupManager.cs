/*
 * Saves and restores the player's progress (high score, highest level, diamonds, selected
 * character and owned-character flags) held on GameManager.env, as a binary file under the
 * persistent data path. LoadData first resets those values to defaults. If no file exists, it
 * imports any older PlayerPrefs values and writes a new file. Otherwise it reads a version number
 * and then a versioned payload from the same stream, and rewrites the file when the saved version
 * is older. Reads go through a binder that accepts only DataV1, int and bool[], and one instance
 * stays alive across scenes through the static env.
 */
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable]
public class DataV1
{
    public int highScore;
    public int highLevel;
    public int gems;
    public int characterSelected;
    public bool[] listOfCharacters;
}

public class BackupManager : MonoBehaviour
{
    #region Variables
    public static BackupManager env;
    /// <summary>
    /// Written as the first object of every save; a file with a lower number is loaded and then
    /// saved again in this format.
    /// </summary>
    int version = 1;
    /// <summary>
    /// Sets the length of the default flags array and how many PlayerPrefs keys are scanned during
    /// import.
    /// </summary>
    int numberCharactersSkin = 60;

    string path;
    #endregion

    //only the types written by this manager may be read back from the save file
    sealed class SaveDataBinder : SerializationBinder
    {
        /// <summary>
        /// Keyed by full type name only, so the assembly name passed to BindToType plays no part in
        /// the match.
        /// </summary>
        static readonly Dictionary<string, Type> allowedTypes = new Dictionary<string, Type>
        {
            { typeof(DataV1).FullName, typeof(DataV1) },
            { typeof(int).FullName, typeof(int) },
            { typeof(bool[]).FullName, typeof(bool[]) }
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type;
            if (typeName != null && allowedTypes.TryGetValue(typeName, out type))
            {
                return type;
            }
            // Any other type name, including null, aborts deserialization, and the callers in
            // LoadData log the exception.
            throw new SerializationException("Unexpected type in save file: " + typeName);
        }
    }

    #region Awake
    private void Awake()
    {
        // The first instance becomes env, and any later duplicate destroys its own object.
        if (env != null && env != this)
        {
            Destroy(gameObject);
        }
        else
        {
            env = this;
        }
        DontDestroyOnLoad(gameObject);

        path = Application.persistentDataPath + "/gamesave.dat";
    }
    #endregion

    #region Init
    /// <summary>
    /// Gives a fresh array of numberCharactersSkin entries, all false, and zeroes every counter, so
    /// a missing or unreadable file leaves a clean state.
    /// </summary>
    void InitDefaultValues()
    {
        GameManager.env.infosCharacters = new bool[numberCharactersSkin];
        Array.ForEach(GameManager.env.infosCharacters, (info) =>
        {
            info = false;
        });
        GameManager.env.characterSelected = 0;
        GameManager.env.highScore = 0;
        GameManager.env.highLevel = 0;
        GameManager.env.diamonds = 0;
    }
    #endregion

    #region Methods
    void LoadCharactersSkinList()
    {
        for (int i = 0; i < numberCharactersSkin; i++)
        {
            // Keys run from "ListCharacters0" to "ListCharacters59", and a missing key returns an
            // empty string; for example, JSON with isAcquired true under "ListCharacters3" sets
            // index 3 to true.
            string data = PlayerPrefs.GetString("ListCharacters" + i);
            if (data != string.Empty)
            {
                Character info = JsonUtility.FromJson<Character>(data);
                if (info.isAcquired)
                {
                    GameManager.env.infosCharacters[i] = true;
                }
            }
        }
    }

    void GetPlayerPrefsIfExist()
    {
        //Verify if the game was played previously (old version) and if it's the case, get all informations corresponding
        if (PlayerPrefs.HasKey("Diamonds"))
        {
            // Called only when the "Diamonds" key is present.
            LoadCharactersSkinList();
            GameManager.env.characterSelected = PlayerPrefs.GetInt("CharacterSelected");
            GameManager.env.highScore = PlayerPrefs.GetInt("HighScore");
            GameManager.env.highLevel = PlayerPrefs.GetInt("HighLevel");
            GameManager.env.diamonds = PlayerPrefs.GetInt("Diamonds");

            // Clears every PlayerPrefs key after the reads, so this import can happen only once.
            PlayerPrefs.DeleteAll();
        }
    }

    public void LoadData()
    {
        // Runs before any read, so a failed or partial load leaves default values rather than
        // stale ones.
        InitDefaultValues();

        if (!File.Exists(path))
        {
            GetPlayerPrefsIfExist();

            try
            {
                // Writes a file at once, so the next launch takes the file branch.
                SaveByVersion();
            }
            catch (Exception e)
            {
                Debug.LogError("Error during backup: " + e);
            }
        }
        else
        {
            //retrieve readable informations if the saved version is different from the current one
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new SaveDataBinder();
            using FileStream file = File.Open(path, FileMode.Open);
            int savedVersion;
            try
            {
                // The version must be read first because it tells LoadByVersion which payload
                // follows; if this read fails, the method returns with defaults.
                savedVersion = (int)bf.Deserialize(file);
            }
            catch (Exception e)
            {
                Debug.LogError("Error while loading the backup: " + e);
                return;
            }

            // An older version is loaded and then rewritten in the current format; an equal or
            // higher one is only loaded.
            if (savedVersion < version)
            {
                try
                {
                    LoadByVersion(savedVersion, bf, file);
                    SaveByVersion();
                }
                catch (Exception e)
                {
                    Debug.LogError("Error: " + e);
                }
            }
            else
            {
                try
                {
                    LoadByVersion(savedVersion, bf, file);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error while loading the backup: " + e);
                }
            }
        }
    }

    /// <summary>
    /// The parameter hides the field; a version with no case reads nothing and keeps the defaults.
    /// </summary>
    void LoadByVersion(int version, BinaryFormatter bf, FileStream file)
    {
        switch (version)
        {
            case 1:
                // Reads the second object in the stream, straight after the version number.
                LoadDataV1((DataV1)bf.Deserialize(file));
                break;
        }
        file.Close();
    }

    void LoadDataV1(DataV1 data)
    {
        GameManager.env.highScore = data.highScore;
        GameManager.env.highLevel = data.highLevel;
        GameManager.env.diamonds = data.gems;
        GameManager.env.characterSelected = data.characterSelected;
        // Takes the stored array as it is, so its length is whatever was saved.
        GameManager.env.infosCharacters = data.listOfCharacters;
    }

    public void SaveByVersion()
    {
        //save data in file
        BinaryFormatter bf = new BinaryFormatter();
        // Create overwrites any existing save, and the stream is not wrapped in a using block.
        FileStream file = File.Create(path);

        bf.Serialize(file, version);

        switch (version)
        {
            case 1:
                bf.Serialize(file, SaveDataV1());
                break;
        }
        file.Close();
    }

    DataV1 SaveDataV1()
    {
        DataV1 saveInfo = new DataV1();
        saveInfo.highScore = GameManager.env.highScore;
        saveInfo.highLevel = GameManager.env.highLevel;
        saveInfo.gems = GameManager.env.diamonds;
        saveInfo.characterSelected = GameManager.env.characterSelected;
        // Stores a reference to GameManager's own array, not a copy.
        saveInfo.listOfCharacters = GameManager.env.infosCharacters;
        return saveInfo;
    }
    #endregion
}
