using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The battle editor's file panel. Init(true) opens an existing battle: the dropdown lists the
/// battle files of battleFolder, choosing one fills the name field. Init(false) names a new file
/// (or picks an existing one to overwrite). Confirm hands the full path to onFileOpen or
/// onFileCreated; their listeners hide the panel once the file is read or written, so on a failed
/// load it stays open for another choice. Cancel hides the panel.
/// </summary>
public class UI_FileBrowser : MonoBehaviour
{
    [Serializable]
    public class StringEvent : UnityEvent<string> { }

    /// <summary>
    /// Battles are saved as XML.
    /// </summary>
    public const string fileExtension = ".xml";

    /// <summary>
    /// The folder battles are listed from and saved to: "Battles" in the game's folder under the
    /// user's config folder, unless set otherwise. A name typed as a full path is used as it is.
    /// </summary>
    public static string battleFolder = defaultBattleFolder();

    [Header("Events")]
    public StringEvent onFileOpen = new StringEvent();
    public StringEvent onFileCreated = new StringEvent();

    [Header("UI")]
    public Text titleText;
    public Dropdown fileDropdown;
    public InputField fileNameInputField;
    public Button confirmButton;
    public Button cancelButton;
    /// <summary>
    /// Tells what is missing or went wrong (no name, file not found, ...).
    /// </summary>
    public Text infoText;

    private bool openMode;
    private bool listenersAdded;

    /// <summary>
    /// Full paths of the files in the dropdown, in its order.
    /// </summary>
    private string[] files = new string[0];

    void Awake()
    {
        addListeners();
    }

    /// <summary>
    /// Shows the panel: open picks an existing file, otherwise a new file is named.
    /// </summary>
    public void Init(bool open)
    {
        addListeners();
        openMode = open;

        if (titleText != null)
        {
            titleText.text = open ? "Load battle" : "Save battle as";
        }

        if (confirmButton != null && confirmButton.GetComponentInChildren<Text>() != null)
        {
            confirmButton.GetComponentInChildren<Text>().text = open ? "Load" : "Save";
        }

        refreshFileList();

        if (open && files.Length > 0)
        {
            setFileName(Path.GetFileNameWithoutExtension(files[selectedIndex()]));
        }
        else
        {
            setFileName("");
        }

        if (open && files.Length == 0)
        {
            showInfo("No saved battles in " + battleFolder);
        }
        else
        {
            showInfo("");
        }
    }

    private void addListeners()
    {
        if (listenersAdded)
        {
            return;
        }
        listenersAdded = true;

        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(confirm);
        }

        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(cancel);
        }

        if (fileDropdown != null)
        {
            fileDropdown.onValueChanged.AddListener(fileSelected);
        }
    }

    private void refreshFileList()
    {
        files = new string[0];

        try
        {
            if (Directory.Exists(battleFolder))
            {
                files = Directory.GetFiles(battleFolder, "*" + fileExtension);
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("The battle folder could not be read: " + e.Message);
        }

        if (fileDropdown == null)
        {
            return;
        }

        fileDropdown.options.Clear();
        for (int i = 0; i < files.Length; i++)
        {
            fileDropdown.options.Add(new Dropdown.OptionData(Path.GetFileNameWithoutExtension(files[i])));
        }

        fileDropdown.value = 0;
    }

    private int selectedIndex()
    {
        if (fileDropdown == null || files.Length == 0)
        {
            return 0;
        }

        int index = fileDropdown.value;
        if (index < 0)
        {
            return 0;
        }
        if (index >= files.Length)
        {
            return files.Length - 1;
        }
        return index;
    }

    private void fileSelected(int index)
    {
        if (index >= 0 && index < files.Length)
        {
            setFileName(Path.GetFileNameWithoutExtension(files[index]));
            showInfo("");
        }
    }

    private void confirm()
    {
        string fileName = fileNameInputField != null ? fileNameInputField.text.Trim() : "";

        if (fileName.Length == 0)
        {
            showInfo(openMode ? "Choose a battle to load" : "Enter a name for the battle");
            return;
        }

        if (!Path.IsPathRooted(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
        {
            showInfo("The name contains characters a file name cannot have");
            return;
        }

        string path = Path.IsPathRooted(fileName) ? fileName : Path.Combine(battleFolder, fileName);

        if (openMode)
        {
            // A name given without extension means the battle file of that name.
            if (!File.Exists(path) && !Path.HasExtension(path) && File.Exists(path + fileExtension))
            {
                path += fileExtension;
            }

            if (!File.Exists(path))
            {
                showInfo("There is no file " + fileName);
                return;
            }

            showInfo("");
            invoke(onFileOpen, path);
        }
        else
        {
            if (!Path.HasExtension(path))
            {
                path += fileExtension;
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            catch (Exception e)
            {
                showInfo("The folder could not be created: " + e.Message);
                return;
            }

            showInfo("");
            invoke(onFileCreated, path);
        }
    }

    private void invoke(StringEvent fileEvent, string path)
    {
        try
        {
            fileEvent.Invoke(path);
        }
        catch (Exception e)
        {
            Debug.LogWarning("File " + path + " failed: " + e.Message);
            showInfo("The file could not be " + (openMode ? "read" : "written") + ": " + e.Message);
        }
    }

    private void cancel()
    {
        gameObject.SetActive(false);
    }

    private void setFileName(string fileName)
    {
        if (fileNameInputField != null)
        {
            fileNameInputField.text = fileName;
        }
    }

    private void showInfo(string message)
    {
        if (infoText != null)
        {
            infoText.text = message;
        }
    }

    private static string defaultBattleFolder()
    {
        string config = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        if (string.IsNullOrEmpty(config))
        {
            config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
        }
        return Path.Combine(config, "CustomBattleEditor", "Battles");
    }
}
