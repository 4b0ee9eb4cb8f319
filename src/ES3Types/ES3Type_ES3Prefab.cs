/*
 * Registers a serializer type for ES3Prefab whose constructor stores itself in the static
 * Instance; writing emits nothing and reading always yields null.
 */
using UnityEngine;
using ES3Internal;
using UnityEngine.Scripting;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	public class ES3Type_ES3Prefab : ES3Type
	{
		public static ES3Type Instance = null;

		public ES3Type_ES3Prefab() : base(typeof(ES3Internal.ES3Prefab))
		{
			Instance = this;
		}

		
		public override void Write(object obj, ES3Writer writer){}

		
		public override async System.Threading.Tasks.Task WriteAsync(object obj, ES3Writer writer){}

		
		public override object Read<T>(ES3Reader reader){return null;}
	}
}
