#if UNITY_5_3_OR_NEWER
using System;
using Dalmelix.Quests;
using ES3Internal;
using Dalmelix.Quests.Conditions;
using System.Linq;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3Properties(new string[]{})]
	public class ES3UserType_QuestProgressData : ES3ObjectType
	{
		public static ES3Type Instance = null;
		
		public ES3UserType_QuestProgressData() : base(typeof(QuestProgressData)){ Instance = this; priority = 1;}

		protected override void WriteObject(object obj, ES3Writer writer)
		{
			var instance = (QuestProgressData)obj;
			writer.WriteProperty("Quest", instance.Quest.UniqueID.Identifier);
			writer.WriteProperty("Stage", instance.Stage.UniqueID.Identifier);
			writer.WriteProperty("Conditions", instance.Conditions.Select(x => x.UniqueID.Identifier).ToList());
			writer.WriteProperty("AdditionalData", instance.AdditionalData);
		}

		protected override async System.Threading.Tasks.Task WriteObjectAsync(object obj, ES3Writer writer)
		{
			var instance = (QuestProgressData)obj;
			await writer.WritePropertyAsync("Quest", instance.Quest.UniqueID.Identifier);
			await writer.WritePropertyAsync("Stage", instance.Stage.UniqueID.Identifier);
			await writer.WritePropertyAsync("Conditions", instance.Conditions.Select(x => x.UniqueID.Identifier).ToList());
			await writer.WritePropertyAsync("AdditionalData", instance.AdditionalData);
		}

		protected override void ReadObject<T>(ES3Reader reader, object obj)
		{
			var instance = (QuestProgressData)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "Quest":
						string Quest = reader.Read<System.String>();
						instance.Quest = MELRALIX.Game.Instance.Database.Scriptables.Get<Dalmelix.Quests.Quest>(Quest);
						break;
					case "Stage":
						string Stage = reader.Read<System.String>();
						instance.Stage = MELRALIX.Game.Instance.Database.Scriptables.Get<Dalmelix.Quests.QuestStage>(Stage);
						break;
					case "Conditions":
						var ___cond_ids = reader.Read<System.Collections.Generic.List<string>>();
						var Conditions = new System.Collections.Generic.List<StageCondition>();
						foreach (var ___cond in ___cond_ids)
							Conditions.Add(MELRALIX.Game.Instance.Database.Scriptables.Get<Dalmelix.Quests.Conditions.StageCondition>(___cond));
						instance.Conditions = Conditions;
						break;
					case "AdditionalData":
						foreach (var pair in reader.Read<System.Collections.Generic.Dictionary<string, object>>())
							instance.AdditionalData[pair.Key] = pair.Value;
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}

		protected override object ReadObject<T>(ES3Reader reader)
		{
			var instance = new QuestProgressData(null);
			ReadObject<T>(reader, instance);
			return instance;
		}
	}


	public class ES3UserType_QuestProgressDataArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_QuestProgressDataArray() : base(typeof(QuestProgressData[]), ES3UserType_QuestProgressData.Instance)
		{
			Instance = this;
		}
	}
}
#endif
