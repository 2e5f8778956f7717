/*
 * Quest chest whose objectives come from server data, plus debug requests that change the quest on
 * the server and re-apply its reply. apply_data runs the base chest parse first and then syncs the
 * objective list; the chest becomes ready to open once every objective is finished.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class ChestQuest : ChestBase
{
	public const string KEY_OBJECITVE_TYPE = "objective_type";
	
	private const string KEY_OBJECTIVES = "objectives";
	private const string KEY_PROGRESS = "progress";
	private const string KEY_QUEST = "quest";
	
	public List<QuestObjective> Objectives { get; private set; }
	public bool IsReadyToOpen { get; private set; }
	/// <summary>
	/// A quest chest counts as locked only while its unlock is under way; IsInProgress is the state
	/// of being neither unlocking nor ready.
	/// </summary>
	public override bool IsLocked { get { return IsUnlocking; } }
	public bool IsInProgress { get { return !IsLocked && !IsReadyToOpen; } }
	
	/// <summary>
	/// Fails when the base data or the objectives list is missing, and a failing objective clears
	/// the whole list before returning false. IsReadyToOpen uses All, which is true for an empty
	/// list, so zero objectives reads as ready.
	/// </summary>
	public override bool apply_data(IDictionary data)
	{
		if (!base.apply_data(data))
		{
			return false;
		}
		
		IList objectives = null;
		if (!DictHelper.try_get_object(data, KEY_OBJECTIVES, out objectives))
		{
			return false;
		}
		
		if (Objectives == null)
		{
			// Objectives are reused by index across updates so UI references stay valid. Extra old
			// entries beyond the new count are removed after the update.
			Objectives = new List<QuestObjective>(objectives.Count);
		}
		
		for (int i = 0; i < objectives.Count; ++i)
		{
			QuestObjective qo = null;
			if (Objectives.is_index_valid(i))
			{
				qo = Objectives[i];
			}
			else
			{
				qo = new QuestObjective();
				Objectives.Add(qo);
			}
			
			if (!qo.apply_data(objectives[i] as IDictionary))
			{
				Objectives.Clear();
				return false;
			}
		}
		
		// With three old objectives and two new ones, the first two are updated and the third is
		// removed here.
		if (Objectives.Count > objectives.Count)
		{
			Objectives.RemoveRange(objectives.Count, Objectives.Count - objectives.Count);
		}
		
		IsReadyToOpen = Objectives.All(x => x.IsFinished);
		return true;
	}
	
	[Conditional("UNITY_EDITOR")]
	[Conditional("DEBUG")]
	public void debug_complete()
	{
		RESTfulServerCallManager.send(RESTfulActionType.DebugQuestsComplete, on_debug_complete_result);
	}
	
	/// <summary>
	/// Sends the same debug action as debug_complete, with the progress amount added to the
	/// request.
	/// </summary>
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_add_progress(int progress)
	{
		var data = new Dictionary<string, object>();
		data[KEY_PROGRESS] = progress;
		RESTfulServerCallManager.send(RESTfulActionType.DebugQuestsComplete, data, on_debug_complete_result);
	}
	
	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_set_quest_type(ObjectiveType objective_type)
	{
		if (objective_type == ObjectiveType.Invalid)
		{
			return;
		}
		
		var data = new Dictionary<string, object>();
		data[KEY_CHEST_ID] = ChestID;
		data[KEY_OBJECITVE_TYPE] = EnumCache.OBJECTIVE_TYPE[objective_type];
		
		RESTfulServerCallManager.send(RESTfulActionType.DebugChestSetQuestType, data, on_debug_set_quest_type_result);
	}

	/// <summary>
	/// The reply carries the quest under its own key, and it is applied to this chest.
	/// </summary>
	private void on_debug_complete_result(object obj)
	{
		var data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(data))
		{
			return;
		}
		
		IDictionary quest_data = null;
		if (!DictHelper.try_get_object(data.ResponseData, KEY_QUEST, out quest_data))
		{
			return;
		}
		
		apply_data(quest_data);
	}
	
	/// <summary>
	/// The reply carries the whole chest under KEY_CHEST, which is applied to this chest.
	/// </summary>
	private void on_debug_set_quest_type_result(object obj)
	{
		var data = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(data))
		{
			return;
		}
		
		IDictionary chest_data = null;
		if (!DictHelper.try_get_object(data.ResponseData, KEY_CHEST, out chest_data))
		{
			return;
		}
		
		apply_data(chest_data);
	}
}
