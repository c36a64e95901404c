/*
 * Shows a sequence of localised tutorial messages in a character dialogue box inside a popup, one
 * message per tap or click. Create instantiates the prefab and calls Init before Unity runs Start,
 * so Messages is already set when Start shows the first one. After the last message, the
 * dialogue's outro plays and its OutroEnded event closes the popup.
 */
using System.Linq;
using ZALVATIA;
using log4net;
using log4net.Core;
using Tutorial;
using UnityEngine;
using Zeus.UI;

public class TutorialTextPopupController : AbstractPopupController
{
    public static TutorialTextPopupController Create(
        string[] messages,
        TutorialStep_PresentFrontendText.CharacterChoice character,
        string prefabPath = "UIScreensTemp/Popup/TutorialTextPopup")
    {
        // Resources.Load by path, so prefabPath must name a prefab that carries this component.
        var po = UnityEngine.Object.Instantiate(Resources.Load<TutorialTextPopupController>(prefabPath));
        po.Init(messages, character);
        return po;
    }


    [SerializeField]
    private PrefabLink MasonBoxLink;
    
    [SerializeField]
    private TutorialCharacterAndText masonText;
    
    /// <summary>
    /// Localisation key for the speaker name shown with every message.
    /// </summary>
    [SerializeField]
    private string nameKey = "card.name.66";
    
    private string[] Messages;
    private int currentIndex = 0;
    
    public override bool HideOverlay()
    {
        return true;
    }

    void Start()
    {
        // Falls back to the component on the linked prefab instance when none is assigned in the
        // inspector.
        if (masonText == null)
        {
            masonText = MasonBoxLink.GetPrefabInstance().GetComponent<TutorialCharacterAndText>();
        }

        masonText.OnOutroEnded += MasonTextOnOnOutroEnded;
        ShowMessage( true);
    }

    void MasonTextOnOnOutroEnded(TutorialCharacterAndText dialogue)
    {
        CloseButtonPressed();
    }
        
    void Update()
    {
        // A mouse press and a touch that begin in the same frame count as one tap.
        if(Input.GetMouseButtonDown(0) 
        || Input.touches.Any((t) => t.phase == TouchPhase.Began))
        {
            currentIndex++;
            if (currentIndex < Messages.Length)
            {
                ShowMessage( false);
            }
            else
            {
                masonText.TriggerCharacterAndTextOutro();
            }
        }
    }

    private void Init(
        string[] messages,
        TutorialStep_PresentFrontendText.CharacterChoice character)
    {
        CanExitWithNoResponse = false;
        
        Messages = messages;
        currentIndex = 0;
    }

    public void ShowMessage(bool playIntro)
    {
        string name = LocalisationManager.Instance.LookupString(nameKey);
        // Messages holds localisation keys and needs at least one entry, since Start shows index
        // 0.
        string temp = LocalisationManager.Instance.LookupString(Messages[currentIndex]);
        
        masonText.ShowCharacterText(temp, name, playIntro);
    }

    public override void Close()
    {
        Destroy(this.gameObject);
    }
}
