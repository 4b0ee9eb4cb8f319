/*
 * Saves and restores a JobsOrder as its two dictionaries: JobsCollectionIndex, which maps strings
 * to ints, and JobsCollectionOrder, which maps strings to lists of strings. Both writers pass an
 * explicit ES3 type for each dictionary, obtained from ES3TypeMgr.GetOrCreateES3Type. The reader
 * fills an existing instance, and the overload without a target creates a new JobsOrder and
 * delegates to it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ES3Internal;
using Dalmelix.Managers;
using UnityEngine;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"JobsCollectionIndex", "JobsCollectionOrder"})]
	public class ES3UserType_JobsOrder : ES3ObjectType
	{
		public static ES3Type Instance;

        public ES3UserType_JobsOrder() : base(typeof(Dalmelix.Managers.JobsOrder))
        {
            Instance = this;
			priority = 1;
        }
        
        protected override void WriteObject(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Managers.JobsOrder)obj;
			// The ES3 type is requested for the dictionary's full generic type, not inferred from
			// the value.
			writer.WriteProperty("JobsCollectionIndex", instance.JobsCollectionIndex, ES3TypeMgr.GetOrCreateES3Type(typeof(Dictionary<string, int>), true));
			writer.WriteProperty("JobsCollectionOrder", instance.JobsCollectionOrder, ES3TypeMgr.GetOrCreateES3Type(typeof(Dictionary<string, List<string>>), true));
        }

        protected override async Task WriteObjectAsync(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Managers.JobsOrder)obj;
			await writer.WritePropertyAsync("JobsCollectionIndex", instance.JobsCollectionIndex, ES3TypeMgr.GetOrCreateES3Type(typeof(Dictionary<string, int>), true));
			await writer.WritePropertyAsync("JobsCollectionOrder", instance.JobsCollectionOrder, ES3TypeMgr.GetOrCreateES3Type(typeof(Dictionary<string, List<string>>), true));
		}

		protected override void ReadObject<T>(ES3Reader reader, object obj)
        {
			var instance = (Dalmelix.Managers.JobsOrder)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "JobsCollectionIndex":
						// A property missing from the file leaves the matching dictionary as the
						// JobsOrder constructor set it.
						instance.JobsCollectionIndex = reader.Read<Dictionary<string, int>>();
						break;
					case "JobsCollectionOrder":
						instance.JobsCollectionOrder = reader.Read<Dictionary<string, List<string>>>();
						break;
					default:
						reader.Skip();
						break;
				}
			}
        }

		protected override object ReadObject<T>(ES3Reader reader)
        {
            // Used when a JobsOrder is read without an existing target: a new instance is built,
            // filled by the overload above, and returned.
            var instance = new Dalmelix.Managers.JobsOrder();
            ReadObject<T>(reader, instance);
            return instance;
        }
    }

    public class ES3UserType_JobsOrderArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Takes ES3UserType_JobsOrder.Instance as it stands at construction, so that type must be
		/// created first.
		/// </summary>
		public ES3UserType_JobsOrderArray() : base(typeof(Dalmelix.Managers.JobsOrder[]), ES3UserType_JobsOrder.Instance)
		{
			Instance = this;
		}
	}
}
