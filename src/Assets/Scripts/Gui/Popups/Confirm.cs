/*
 * Shows a yes/no dialog from a message locale key and a callback, with an optional checkbox when
 * an OptionTitle key is present. The callback receives three values: whether OK was chosen, the
 * checkbox state, and whether the back button was used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;

namespace Assets.Scripts.Gui.Popups
{
    public class Confirm : Popup
    {
        public const string MessageLocaleKeyArgument = "Message";
        public const string CallbackArgument = "Callback";
        public const string OptionTitleLocaleKeyArgument = "OptionTitle";
        public TextMesh Message;
        public TextMesh OptionTitle;
        public Eon.Gui.Button OptionCheckbox;
        protected Action<bool, bool, bool> _callback;
        protected bool _checked;

        public override void Opened(Dictionary<string, object> args)
        {
            // Message and Callback are required keys, because the indexer throws if either is
            // missing.
            string messageKey = args[MessageLocaleKeyArgument] as string;
            Message.text = LocaleManager.GetText(messageKey);

            var hasOption = args.Keys.Contains(OptionTitleLocaleKeyArgument);
            OptionCheckbox.SetEnable(hasOption, false);
            OptionTitle.gameObject.SetActive(hasOption);
            if (hasOption)
            {
                string optionKey = args[OptionTitleLocaleKeyArgument] as string;
                OptionTitle.text = LocaleManager.GetText(optionKey);
            }

            // The as-cast yields null if Callback holds a delegate of another signature.
            _callback = args[CallbackArgument] as Action<bool, bool, bool>;
        }

        public void OnOk()
        {
            StartCoroutine(OnOkCorr());
        }

        private IEnumerator OnOkCorr()
        {
            // OK hides the root, waits 0.5 s, runs the callback and then closes. Cancel and Back
            // close first and then call back.
            Disable();
            yield return new WaitForSeconds(0.5f);
            Actions.Exec(_callback, true, _checked, false);
            Close();
        }

        public void OnCancel()
        {
            Close();
            Actions.Exec(_callback, false, _checked, false);
        }

        public void OnOption()
        {
            // The flag starts false for each instance and is flipped on every checkbox press.
            _checked = !_checked;
            OptionCheckbox.SetCheckBoxState(_checked);
        }

        protected override void Back()
        {
            Close();
            Actions.Exec(_callback, false, _checked, true);
        }
    }
}
