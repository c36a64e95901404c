/*
 * Popup that takes a clan message, passes it to the callback given to Create and closes; Return or
 * keypad Enter acts like the send button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI.Screens;
namespace UI.Screens {
	public class SendClanMessagePopup: AbstractPopupController {
		[SerializeField]
		private TextMeshProUGUI MessageText;
		[SerializeField]
		private TMP_InputField FocusGameObject;
		private const string prefabPath = "UIScreensTemp/Popup/SendClanMessagePopup";
		private Action<string> callback;
		public static SendClanMessagePopup Create(Action<string> callback) {
			SendClanMessagePopup prefab = Resources.Load<SendClanMessagePopup>(prefabPath);
			SendClanMessagePopup popup = GameObject.Instantiate(prefab);
			popup.Init(callback);
			return popup;
		}
		public void Init(Action<string> callback) {
			this.callback = callback;
		}
		void Update() {

			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				SendButtonPressed();
			}
		} 
		public void SendButtonPressed() {
			// Removes U+200B zero-width spaces before the empty check, so a field holding only
			// those counts as empty.
			string messageText = MessageText.text.Replace("\u200B", "");
			// Whitespace-only input keeps the popup open and calls nothing.
			if (messageText.Trim().Length != 0) {
				// Cuts the untrimmed text to maxChatMessageLength from the social settings: with a
				// limit of 5, "hello world" is sent as "hello".
				string trimmedMessage = messageText.Substring(0,
				                                                   Math.Min(messageText.Length,
				                                                            FriendsManager.Instance.
				                                                                GetSocialSettings().maxChatMessageLength));
				callback(trimmedMessage);
				CloseButtonPressed();
			}
		}
		public override void Close() {
			Destroy(this.gameObject);
		}
		public override void SetInteractive(bool isInteractive) {
		}
	}
}
