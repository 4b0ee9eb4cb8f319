/*
 * Exposes a TextAsset loaded from Resources as an in-memory stream; a missing asset yields an
 * empty stream, which Exists reports as false.
 */
using UnityEngine;
using System.IO;

namespace ES3Internal
{
	internal class ES3ResourcesStream : MemoryStream
	{
		public bool Exists { get{ return Length > 0; } }

		public ES3ResourcesStream(string path) : base(GetData(path)){}

		private static byte[] GetData(string path)
		{
			var textAsset = UnityEngine.Resources.Load(path) as TextAsset;
			if(textAsset == null)
				return new byte[0];
			return textAsset.bytes;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
