/*
 * Holds an image with its width and height, either as encoded bytes embedded in the object
 * (saveBuffer true) or as a file path. It converts the image to and from JSON and to and from a
 * binary SerializationReader/Writer stream, each tagged with a format version. CreateTexture
 * decodes the stored bytes, or the file's bytes, into a Texture2D through LoadImage. A binary list
 * is a count followed by each image, and a negative count reads back as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Core.Unity.Serialization
{
    [System.Serializable]
    public class SerializedImage
    {
        internal const int __VERSION = 2;

        public int      width;
        public int      height;
        public bool     saveBuffer;
        public byte[]   buffer;
        public string   imagePath;

        public Vector2 size => new Vector2(width, height);
        public Texture2D texture {get; private set;}
        
        public SerializedImage() {}
        
        /// <summary>
        /// When there is no buffer, or the path points to no file, texture stays as it was. In path
        /// mode the file's bytes are also kept in buffer. LoadImage takes its size from the decoded
        /// image, not from width and height.
        /// </summary>
        public void CreateTexture(bool compress = true)
        {
            if (saveBuffer)
            {
                if (buffer != null && buffer.Length > 0)
                {
                    texture = new Texture2D(width, height, UnityEngine.TextureFormat.RGBA32, false);
                    texture.LoadImage(buffer);
                    if (compress)
                        texture.Compress(true);
                }
            }
            else
            {
                if (File.Exists(imagePath))
                {
                    buffer = File.ReadAllBytes(imagePath);
                    texture = new Texture2D(width, height, UnityEngine.TextureFormat.RGBA32, false);
                    texture.LoadImage(buffer);
                    if (compress)
                        texture.Compress(true);
                }
            }
        }
        
        public static SerializedImage ReadJSON(JSONNode parent)
        {
            SerializedImage res = new SerializedImage();
            
            int version = parent["version"].GetInt(0);
            // Versions up to __VERSION (2) are read the same way. A higher version logs an error
            // and returns an object with only default fields.
            if (version <= __VERSION)
            {
                res.width       = parent["width"].AsInt;
                res.height      = parent["height"].AsInt;
                res.saveBuffer  = parent["saveBuffer"].AsBool;

                // The buffer is stored as a Base64 string, so it is decoded back to bytes here;
                // path mode reads only the path.
                if (res.saveBuffer)
                    res.buffer  = Convert.FromBase64String((string)parent["buffer"]);
                else
                    res.imagePath = (string)parent["path"];
            }
            else
                Debug.LogErrorFormat("SerializedImage's version is too low [{0}=>{1}], unable to read the file",version,__VERSION);
            
            return res;
        }

        
        public void WriteToJSON(JSONNode parent)
        {
            // Keys and the choice between buffer and path mirror ReadJSON. The version written is
            // always the current __VERSION.
            parent["version"].AsInt     = __VERSION;
            parent["width"].AsInt       = width;
            parent["height"].AsInt      = height;
            parent["saveBuffer"].AsBool = saveBuffer;
            
            if (saveBuffer)
                parent["buffer"] = Convert.ToBase64String(buffer);
            else
                parent["path"] = imagePath;
        }
    }

    public static class SerializedImageExtension
    {
        public static List<SerializedImage> ReadSerializedImageList(this SerializationReader sr)
        {
            int size = sr.ReadInt32();
            // A count of 0 gives an empty list, while a negative count gives null.
            if (size < 0)
                return null;
            
            List<SerializedImage> list = new List<SerializedImage>(size);
            
            for (int i = 0; i < size; i++)
                list.Add(ReadSerializedImage(sr));
            
            return list;
        }

        public static SerializedImage ReadSerializedImage(
            this SerializationReader sr)
        {
            SerializedImage res = new SerializedImage();
            
            // The version is used only to tell version 1 apart; 2 and any later value take the
            // flag-based layout.
            int version = sr.ReadInt32();
            
            res.width   = sr.ReadInt32();
            res.height  = sr.ReadInt32();

            // Version 1 streams hold only the bytes after the size, with no flag or path.
            // Those bytes are the embedded image, so saveBuffer is set here.
            if (version == 1)
            {
                res.saveBuffer = true;
                res.buffer = sr.ReadByteArray();
            }
            else
            {
                res.saveBuffer  = sr.ReadBoolean();
                
                if (res.saveBuffer)
                    res.buffer  = sr.ReadByteArray();
                else
                    res.imagePath = sr.ReadString();
            }
            
            return res;
        }

        public static void Write(this SerializationWriter sw, List<SerializedImage> serializedImages)
        {
            // The count written first is the size that ReadSerializedImageList reads back.
            sw.Write(serializedImages.Count);
            for (int i = 0; i < serializedImages.Count; i++)
                sw.Write(serializedImages[i]);
        }

        public static void Write(this SerializationWriter sw, SerializedImage serializedImage)
        {
            // The field order must match ReadSerializedImage: version, width, height, flag, then
            // the bytes or the path.
            sw.Write(SerializedImage.__VERSION);
            sw.Write(serializedImage.width);
            sw.Write(serializedImage.height);

            sw.Write(serializedImage.saveBuffer);
            
            if (serializedImage.saveBuffer)
                sw.Write(serializedImage.buffer);
            else
                sw.Write(serializedImage.imagePath);
        }
    }
}
