/*
 * Places a tutorial character widget at an anchor and shows the character icon and one speech
 * bubble holding the given text. A click on OK is passed on to the running tutorial battle. Awake
 * caches the widget's transform and the child tweens of each bubble, and populate relies on those
 * caches. populate hides the whole widget when the anchor or offset is missing. On every other
 * call it first hides all three bubbles, then shows only the one chosen by the text position.
 */
using UnityEngine;

/// <summary>
/// チュートリアルキャラクター
/// </summary>
public class WidgetTutorialCharacter : ResourceBase 
{
	#region SERIALIZE
	[SerializeField]
	private GameObject m_display_speech_bubble_left = null;
	[SerializeField]
	private GameObject m_display_speech_bubble_ok = null;
	[SerializeField]
	private GameObject m_display_speech_bubble_top = null;
	[SerializeField]
	private UITexture m_icon_character = null;
	[SerializeField]
	private UILabel[] m_labels = null;
	[SerializeField]
	private Transform m_transform_offset = null;
	[SerializeField]
	private UITweener[] m_tweens_show = null;
	/// <summary>
	/// Applied as the local z of the widget at the end of populate, but only when there is text to
	/// show.
	/// </summary>
	[SerializeField]
	private float m_position_z_offset = -1000.0f;
	#endregion

	#region MEMBER
	private Transform m_transform = null;
	/// <summary>
	/// Filled in Awake from each bubble's children, so all three bubble objects must be assigned.
	/// </summary>
	private UITweener[] m_tweens_speech_bubble_left = null;
	private UITweener[] m_tweens_speech_bubble_ok = null;
	private UITweener[] m_tweens_speech_bubble_top = null;
	#endregion

	#region METHOD
	public void populate(TutorialCharacterVariant character_variant, TutorialCharacterTextPosition text_position, string text, Transform anchor, Transform offset, bool slide_in = true) {
		// A missing anchor or offset hides the widget and skips every step below.
		if (anchor == null || offset == null) {
			NGUITools.SetActive(this.gameObject, false);
			return;
		}

		NGUITools.SetActive(this.gameObject, true);

		m_transform.position = anchor.position;

		if (m_transform_offset != null) {
			m_transform_offset.position = offset.position;
		}

		if (slide_in) {
			UIHelper.play_tweens(m_tweens_show, true, true);
		} else {
			UIHelper.play_tweens(m_tweens_show, false, false);
			UIHelper.reset_tweens(m_tweens_show, false);
		}

		// キャラクタアイコン
		if (m_icon_character != null) {
			// テクスチャ
			Texture2D character_texture = (character_variant == TutorialCharacterVariant.None) ? null : MonoBehaviourSingleton<TutorialManager>.Instance.get_character_texture(character_variant);

			// 表示
			NGUITools.SetActive(m_icon_character, character_texture != null);
			m_icon_character.mainTexture = character_texture;
		}

		// 喋り吹き出し
		NGUITools.SetActive(m_display_speech_bubble_left, false);
		NGUITools.SetActive(m_display_speech_bubble_ok, false);
		NGUITools.SetActive(m_display_speech_bubble_top, false);

		// Null or empty text leaves every bubble hidden and skips the tweens, the label and the z
		// placement.
		if (string.IsNullOrEmpty(text)) {
			return;
		}

		GameObject speech_bubble = null;
		UITweener[] tweens_speech_bubble = null;

		// A position not listed here leaves the bubble and its tweens null.
		switch (text_position) {
			case TutorialCharacterTextPosition.Left:
				speech_bubble = m_display_speech_bubble_left;
				tweens_speech_bubble = m_tweens_speech_bubble_left;
				break;
			case TutorialCharacterTextPosition.OK:
				speech_bubble = m_display_speech_bubble_ok;
				tweens_speech_bubble = m_tweens_speech_bubble_ok;
				break;
			case TutorialCharacterTextPosition.Top:
				speech_bubble = m_display_speech_bubble_top;
				tweens_speech_bubble = m_tweens_speech_bubble_top;
				break;
		}

		NGUITools.SetActive(speech_bubble, true);

		// TWEEN再生
		UIHelper.play_tweens(tweens_speech_bubble, true, true);

		// ラベル
		UIHelper.set_text(m_labels, text);

		// Z位置だけを手動で指定する
		Vector3 widget_position = m_transform.localPosition;
		// Only z is set by hand; x and y still come from the anchor position set earlier.
		widget_position.z = m_position_z_offset;
		m_transform.localPosition = widget_position;
	}
	
	/// <summary>
	/// チュートリアルを続ける
	/// </summary>
	public void on_ok_clicked() {
		// Clicks do nothing unless the current battle is a BattleTutorial.
		BattleTutorial tutorial_battle = Main.BattleManager.Battle as BattleTutorial;
		if (tutorial_battle == null) {
			return;
		}

		tutorial_battle.continue_tutorial();
	}
	#endregion

	#region MESSAGE
	private void Awake() {
		m_transform = this.transform;
		m_tweens_speech_bubble_left = m_display_speech_bubble_left.GetComponentsInChildren<UITweener>();
		m_tweens_speech_bubble_ok = m_display_speech_bubble_ok.GetComponentsInChildren<UITweener>();
		m_tweens_speech_bubble_top = m_display_speech_bubble_top.GetComponentsInChildren<UITweener>();
	}
	#endregion
}
