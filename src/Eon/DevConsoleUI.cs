/*
 * A singleton that holds the dev console's UI references: output text, input, buttons, toolbar
 * content and a hidden input handler.
 */
using Assets.Scripts.Common.Etc;
using UnityEngine;
using UnityEngine.UI;

namespace Eon
{
    public class DevConsoleUI : Singleton<DevConsoleUI>
    {
        public GameObject UIRootGameObject;
        public Text textOutput;
        public InputField InputField;
        public Button EnterButton;
        public Button CloseButton;
        public Button ClearButton;

        public RectTransform ToolBarContent;
        public GameObject HiddenInputHandler;
    }
}
