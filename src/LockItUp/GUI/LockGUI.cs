/*
 * Runs a single persistent code-entry panel for locking containers, with all state held in static
 * fields. Init must run first: it clones the prefab, finds the buttons and texts by hierarchy
 * path, and wires their clicks to CodeUp, CodeDown and Done. The four code parts live in codeCell
 * as numbers 0 to 4, and UpdateCells shows them. PackCode turns them into one base-5 number, which
 * Done hands to the container to lock it or try to unlock it. ShowGUI and HideGUI bind the target
 * container and switch the cursor, camera and player controls between the panel and the game.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace LockItUp.GUI;

public class LockGUI
{
    private const string s_GUIprefabName = "LockGUI";
    /// <summary>
    /// The panel instance created by Init; it stays null until then, which IsActive treats as
    /// hidden.
    /// </summary>
    private static GameObject? s_lockGUI;

    private static string s_upButton1Name = "Root/Canvas/Lock/CodePanel/Key1/Up";
    private static string s_downButton1Name = "Root/Canvas/Lock/CodePanel/Key1/Down";
    private static string s_key1TextName = "Root/Canvas/Lock/CodePanel/Key1/bkg/Text";

    private static string s_upButton2Name = "Root/Canvas/Lock/CodePanel/Key2/Up";
    private static string s_downButton2Name = "Root/Canvas/Lock/CodePanel/Key2/Down";
    private static string s_key2TextName = "Root/Canvas/Lock/CodePanel/Key2/bkg/Text";

    private static string s_upButton3Name = "Root/Canvas/Lock/CodePanel/Key3/Up";
    private static string s_downButton3Name = "Root/Canvas/Lock/CodePanel/Key3/Down";
    private static string s_key3TextName = "Root/Canvas/Lock/CodePanel/Key3/bkg/Text";

    private static string s_upButton4Name = "Root/Canvas/Lock/CodePanel/Key4/Up";
    private static string s_downButton4Name = "Root/Canvas/Lock/CodePanel/Key4/Down";
    private static string s_key4TextName = "Root/Canvas/Lock/CodePanel/Key4/bkg/Text";
    private const int s_defaultCode = 0;

    private static string s_doneButtonName = "Root/Canvas/Lock/Done_Button_Panel/Done_Button";
    private static string s_doneButtonTextName = "Root/Canvas/Lock/Done_Button_Panel/Done_Button/Text";

    private static Button? s_upButton1;
    private static Button? s_downButton1;
    private static Text? s_key1Text;

    private static Button? s_upButton2;
    private static Button? s_downButton2;
    private static Text? s_key2Text;

    private static Button? s_upButton3;
    private static Button? s_downButton3;
    private static Text? s_key3Text;

    private static Button? s_upButton4;
    private static Button? s_downButton4;
    private static Text? s_key4Text;

    private static Button? s_doneButton;
    private static Text? s_doneButtonText;

    /// <summary>
    /// The container the open panel acts on. ShowGUI sets it and HideGUI clears it, so Done relies
    /// on the panel being shown.
    /// </summary>
    public static Container? s_activeContainer;
    /// <summary>
    /// The current digit for each part; index 0 is the most significant when packed. CodeUp,
    /// CodeDown and UnpackCode keep each value in 0..4.
    /// </summary>
    private static int[] codeCell = new int[Settings.CodeSettings.c_codeLength];
    /// <summary>
    /// Unity's bool conversion of a GameObject makes a null or destroyed panel count as inactive
    /// before activeSelf is read.
    /// </summary>
    public static bool IsActive() => s_lockGUI && s_lockGUI!.activeSelf;

    public static void Init()
    {
        foreach (GameObject prefab in Assets.s_prefabs)
        {
            if(prefab.name != s_GUIprefabName) continue;
            // Only the panel prefab is deactivated, so the copy made by Instantiate also starts
            // inactive.
            prefab.SetActive(false);
            s_lockGUI = Object.Instantiate(prefab);
            break;
        }
        // Keeps the panel across scene loads, so one Init is enough.
        Object.DontDestroyOnLoad(s_lockGUI);
        s_lockGUI!.SetActive(false);

        // Paths are relative to the instance root; Find returns null for a missing path, so the
        // .gameObject access throws.
        s_upButton1 = s_lockGUI.transform.Find(s_upButton1Name).gameObject.GetComponent<Button>();
        s_downButton1 = s_lockGUI.transform.Find(s_downButton1Name).gameObject.GetComponent<Button>();
        s_key1Text = s_lockGUI.transform.Find(s_key1TextName).gameObject.GetComponent<Text>();

        s_upButton2 = s_lockGUI.transform.Find(s_upButton2Name).gameObject.GetComponent<Button>();
        s_downButton2 = s_lockGUI.transform.Find(s_downButton2Name).gameObject.GetComponent<Button>();
        s_key2Text = s_lockGUI.transform.Find(s_key2TextName).gameObject.GetComponent<Text>();

        s_upButton3 = s_lockGUI.transform.Find(s_upButton3Name).gameObject.GetComponent<Button>();
        s_downButton3 = s_lockGUI.transform.Find(s_downButton3Name).gameObject.GetComponent<Button>();
        s_key3Text = s_lockGUI.transform.Find(s_key3TextName).gameObject.GetComponent<Text>();

        s_upButton4 = s_lockGUI.transform.Find(s_upButton4Name).gameObject.GetComponent<Button>();
        s_downButton4 = s_lockGUI.transform.Find(s_downButton4Name).gameObject.GetComponent<Button>();
        s_key4Text = s_lockGUI.transform.Find(s_key4TextName).gameObject.GetComponent<Text>();

        s_doneButton = s_lockGUI.transform.Find(s_doneButtonName).gameObject.GetComponent<Button>();
        s_doneButtonText = s_lockGUI.transform.Find(s_doneButtonTextName).gameObject.GetComponent<Text>();

        // Each lambda captures a fixed index, so buttons 1 to 4 drive cells 0 to 3. AddListener
        // adds to any existing listeners, so a second Init would make each click step twice.
        s_upButton1!.onClick.AddListener(() =>CodeUp(0));
        s_downButton1.onClick.AddListener(() => CodeDown(0));
        s_upButton2!.onClick.AddListener(() =>CodeUp(1));
        s_downButton2.onClick.AddListener(() => CodeDown(1));
        s_upButton3!.onClick.AddListener(() =>CodeUp(2));
        s_downButton3.onClick.AddListener(() => CodeDown(2));
        s_upButton4!.onClick.AddListener(() =>CodeUp(3));
        s_downButton4.onClick.AddListener(() => CodeDown(3));
        s_doneButton!.onClick.AddListener(() => Done());
    }

    public static void CodeUp(int cell)
    {
        const int totalValues = Settings.CodeSettings.c_numSymbols;
        // Wraps upward, for example 4 becomes (4 + 1) % 5 = 0.
        codeCell[cell] = (codeCell[cell] + 1) % totalValues;
        UpdateCells();
    }

    public static void CodeDown(int cell)
    {
        const int totalValues = Settings.CodeSettings.c_numSymbols;
        // Wraps downward, so 0 becomes 4; the <= 0 test also sends any negative value to 4.
        codeCell[cell] = codeCell[cell] <= 0 ? totalValues-1 : codeCell[cell] - 1; 
        UpdateCells();
    }
    public static int PackCode()
    {
        const int totalValues = Settings.CodeSettings.c_numSymbols;
        // Base-5 with cell 0 most significant; cells 1,2,3,4 give 1*125 + 2*25 + 3*5 + 4 = 194,
        // and the full range is 0..624.
        return codeCell[0]*totalValues*totalValues*totalValues + codeCell[1]*totalValues*totalValues + codeCell[2]*totalValues + codeCell[3];
    }
    public static void UnpackCode(int packed)
    {
        const int totalValues = Settings.CodeSettings.c_numSymbols;

        // Fills from the last cell backwards by taking remainders; 194 gives 4, then 38 gives 3,
        // then 7 gives 2, then 1 gives 1. Only 0..624 round-trips exactly.
        for (int i = 3; i >= 0; i--)
        {
            codeCell[i] = packed % totalValues;
            packed /= totalValues;
        }
    }

    public static void Done()
    {
        // A locked container gets the entered code as an unlock attempt, and the outcome is up to
        // Container. An unlocked one is locked, and the entered code is stored as its code. The
        // panel closes either way.
        if (s_activeContainer!.IsLocked())
        {
            s_activeContainer.AttemptUnlock(PackCode());
        }
        else
        {
            s_activeContainer!.SetLocked(true);
            s_activeContainer.SetCode(PackCode());
        }

        HideGUI();
    }
    
    /// <summary>
    /// When the panel is shown it is hidden, whatever container is passed.
    /// </summary>
    public static void ToggleGUI(Container container)
    {
        if (s_lockGUI!.activeSelf)
        {
            HideGUI();
        }
        else
        {  
            ShowGUI(container);
        }
    }

    /// <summary>
    /// true frees and shows the cursor and turns off the camera and the local player's controller,
    /// so clicks on the panel don't turn the view or move the player. false locks and hides the
    /// cursor again and restores both; Player.m_localPlayer must exist.
    /// </summary>
    private static void EnableMouseEtc(bool enable)
    {
        if (enable)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            GameCamera.instance.enabled = false;
            Player.m_localPlayer.GetComponent<PlayerController>().enabled = false;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            GameCamera.instance.enabled = true;
            Player.m_localPlayer.GetComponent<PlayerController>().enabled = true;
        }
    }
    
    /// <summary>
    /// The display table is indexed by [part position, digit], so each position can have its own
    /// labels.
    /// </summary>
    private static void UpdateCells()
    {
        s_key1Text!.text = Settings.CodeSettings.c_codeSegments[0, codeCell[0]];
        s_key2Text!.text = Settings.CodeSettings.c_codeSegments[1, codeCell[1]];
        s_key3Text!.text = Settings.CodeSettings.c_codeSegments[2, codeCell[2]];
        s_key4Text!.text = Settings.CodeSettings.c_codeSegments[3, codeCell[3]];
    }
    
    public static void ShowGUI(Container container)
    {
        s_activeContainer = container;

        // A locked container opens with every part at 0 and is not preloaded with its stored code;
        // an unlocked one starts from its current code.
        if (s_activeContainer!.IsLocked())
        {
            UnpackCode(s_defaultCode);
            s_doneButtonText!.text = "Unlock";
        }
        else
        {
            UnpackCode(s_activeContainer.GetCode());
            s_doneButtonText!.text = "Lock";
        }

        UpdateCells();
        s_lockGUI!.SetActive(true);
        EnableMouseEtc(true);
        
    }

    public static void HideGUI()
    {
        // Returns early when hidden, so repeated calls don't lock the cursor again or re-enable
        // controls.
        if (!IsActive()) return;
        s_lockGUI!.SetActive(false);
        s_activeContainer = null;
        EnableMouseEtc(false);
    }
}
