/*
 * Shows one emote in a slot, either as a pooled image widget or as a text label. populate clears
 * the slot and fills it by emote type, hiding the slot for null. show runs a coroutine that tweens
 * out any current emote, populates the new one, plays its sound and tweens it in. For a positive
 * duration it then waits, tweens out and clears the slot. A click raises a static event with the
 * emote held.
 */
using System;
using System.Collections;
using UnityEngine;

public class WidgetEmoteSlot : MonoBehaviour
{
	public static event Action<EmoteBase> on_emote_click_event;
	
	[SerializeField]
	private Transform m_anchor;
	[SerializeField]
	private UILabel m_label;
	[SerializeField]
	private UITweener m_tween_show;
	
	protected EmoteBase m_emote;
	
	private WidgetEmote m_widget;
	
	public void on_click()
	{
		if (WidgetEmoteSlot.on_emote_click_event != null)
		{
			WidgetEmoteSlot.on_emote_click_event(this.m_emote);
		}
	}
	
	public void populate(EmoteBase emote)
	{
		// reset returns any image widget to the pool and hides the label, so no old content is
		// left when the emote changes.
		this.reset();
		
		this.m_emote = emote;
	
		if (this.m_emote == null)
		{
			NGUITools.SetActive(this, false);
			return;
		}
		
		NGUITools.SetActive(this, true);
		
		if (emote is EmoteImage)
		{
			this.populate_image(emote as EmoteImage);
		}
		else
		{
			// Any emote that is not an EmoteImage is handled as an EmoteText.
			this.populate_text(emote as EmoteText);
		}
	}
	
	public void show(EmoteBase emote, float duration)
	{
		NGUITools.SetActive(this, true);
		// Stopping first cancels a show still in progress, so the new emote replaces it.
		this.StopAllCoroutines();
		this.StartCoroutine(this.show_coroutine(emote, duration));
	}
	
	private void populate_image(EmoteImage emote)
	{
		WidgetEmote widgetEmote = ResourceManager.create<WidgetEmote>(emote.ResourceID, this.m_anchor, true);
		
		if (widgetEmote != null)
		{
			widgetEmote.gameObject.SetActive(true);
			this.m_widget = widgetEmote;
		}
	}
	
	private void populate_text(EmoteText emote)
	{
		NGUITools.SetActive(this.m_label, true);
		this.m_label.text = emote.Text;
	}
	
	private void reset()
	{
		NGUITools.SetActive(this.m_label, false);
		this.m_emote = null;
		
		if (this.m_widget != null)
		{
			this.m_widget.return_to_pool();
			this.m_widget = null;
		}
	}
	
	private IEnumerator show_coroutine(EmoteBase emote, float duration)
	{
		// The hide tween plays only when an emote is already showing.
		if (this.m_emote != null && this.m_tween_show != null)
		{
			float delay = UIHelper.play_tween(this.m_tween_show, false, false);
			yield return new WaitForSeconds(delay);
		}
		
		this.populate(emote);
		
		if (emote == null)
		{
			yield break;
		}
		
		MonoBehaviourSingleton<SoundManager>.Instance.play_sound(emote.PlaySoundData);
		
		if (this.m_tween_show != null)
		{
			float delay = UIHelper.play_tween(this.m_tween_show, true, true);
			yield return new WaitForSeconds(delay);
		}
		
		// With zero or a negative duration, the emote stays shown until the next show or populate.
		if (duration <= 0f)
		{
			yield break;
		}
		
		yield return new WaitForSeconds(duration);
		
		if (this.m_emote != null && this.m_tween_show != null)
		{
			float delay = UIHelper.play_tween(this.m_tween_show, false, false);
			yield return new WaitForSeconds(delay);
		}
		
		this.reset();
		NGUITools.SetActive(this, false);
		
		yield break;
	}
}
