/*
 * Saves and restores the painted texture of a PaintIn3D CwPaintableMeshTexture through Easy Save
 * 3. Writing takes the PNG bytes from GetPngData and stores them under "texture". If the component
 * implements ISaveableComponent, the SaveMembers result follows. On load, the component is
 * activated if needed before the bytes go to LoadFromData. NotifyOnModified is not called right
 * away: it is attached to GameplayManager.AfterObjectsStateLoaded, so it runs when that event is
 * raised. The array type reuses this type's static Instance.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;
using Dalmelix.Managers;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{})]
	public class ES3UserType_CwPaintableMeshTexture : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// Sets the static Instance for the array type and priority 1.
		public ES3UserType_CwPaintableMeshTexture() : base(typeof(PaintIn3D.CwPaintableMeshTexture))
		{ 
			Instance = this;
			priority = 1;
		}


		// The whole texture is stored as one PNG byte array under "texture".
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (PaintIn3D.CwPaintableMeshTexture)obj;

			var textureData = instance.GetPngData();
			writer.WriteProperty("texture", textureData);
            if (obj is Simplicity.Save.ISaveableComponent saveable)
            {
                var data = saveable.SaveMembers();
                if (data == null)
                {
                    return;
                }
                writer.WriteProperty(componentDataPropertyName, data);
            }
        }

		// The texture write is not awaited and runs synchronously; only the component data is
		// awaited.
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (PaintIn3D.CwPaintableMeshTexture)obj;

			var textureData = instance.GetPngData();
			writer.WriteProperty("texture", textureData);

			if (obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var data = saveable.SaveMembers();
				if (data == null)
				{
					return;
				}
				await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
        }

        protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (PaintIn3D.CwPaintableMeshTexture)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "texture":
						{
                            // Activate runs before LoadFromData when the component is not yet
                            // activated, so the bytes are loaded into an activated texture.
                            if (!instance.Activated)
								instance.Activate();
							
							instance.LoadFromData(reader.ReadByteArray());

                            // The notification is deferred to a handler on
                            // AfterObjectsStateLoaded, so it fires when GameplayManager raises
                            // that event rather than during this read; each read of "texture" adds
                            // one handler.
                            GameplayManager.AfterObjectsStateLoaded += () =>
                            {
                                instance.NotifyOnModified();
                            };
                            break;
						}
                    case componentDataPropertyName:
                        var data = reader.Read<object>();

                        // LoadMembers is called only with non-null data on an ISaveableComponent.
                        if (obj is Simplicity.Save.ISaveableComponent component && data != null)
                        {
                            component.LoadMembers(data);
                        }
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
	}



    public class ES3UserType_CwPaintableMeshTextureArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// Captures ES3UserType_CwPaintableMeshTexture.Instance at construction as the element
        /// serialiser.
        /// </summary>
        public ES3UserType_CwPaintableMeshTextureArray() : base(typeof(PaintIn3D.CwPaintableMeshTexture[]), ES3UserType_CwPaintableMeshTexture.Instance)
        {
            Instance = this;
        }
    }
}
