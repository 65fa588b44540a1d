/*
 * Stores per-mesh outline normal data keyed by an integer guid and saves or loads it as a binary
 * file. OutlineData holds either raw vertices and normals or the smoothed normals that
 * SmoothNormals computes from them. OutlineDataFile wraps a list of these entries with a raw or
 * processed type, and the extension methods read and write each entry in the layout that type
 * selects. Writing and reading must use the same type, since processed entries carry only the guid
 * and the smoothed normals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Runtime.Serialization;
using System.IO;
using ZALRAZO.Unity.Serialization;

namespace ZALRAZO.Unity
{
    [Serializable]
    public struct OutlineData : IEquatable<OutlineData>
    {
        public int guid;

        /// <summary>
        /// Original Data
        /// </summary>
        public List<Vector3> vertices;
        public List<Vector3> normals;

        /// <summary>
        /// Processed data
        /// </summary>
        public List<Vector3> smoothedNormals;

        public override bool Equals(object obj)
        {
            return Equals((OutlineData)obj);
        }

        /// <summary>
        /// Equality and the hash code use only guid, so two entries with different normals but the
        /// same guid count as the same item in sets and lookups.
        /// </summary>
        public bool Equals(OutlineData od)
        {
            return this.guid == od.guid;
        }

        public override int GetHashCode()
        {
            return this.guid;
        }

        /// <summary>
        /// Processed form: only smoothedNormals carries data, and the raw lists start empty.
        /// </summary>
        public OutlineData(int guid, List<Vector3> smoothedNormals)
        {
            this.guid = guid;
            this.smoothedNormals = smoothedNormals;

            vertices = new List<Vector3>();
            normals = new List<Vector3>();
        }

        /// <summary>
        /// Raw form: vertices and normals are kept by reference, and smoothedNormals starts empty
        /// until SetSmoothedNormals fills it.
        /// </summary>
        public OutlineData(int guid, List<Vector3> vertices, List<Vector3> normals)
        {
            this.guid = guid;
            this.smoothedNormals = new List<Vector3>();
            this.vertices = vertices;
            this.normals = normals;
        }

        public void SetSmoothedNormals(List<Vector3> smoothedNormals) { this.smoothedNormals = smoothedNormals; }

        /// <summary>
        /// Returns a list in which every vertex whose position occurs more than once gets the
        /// normalized sum of the normals at that position, while unique positions keep their own
        /// normal; normals needs an entry for each vertex index. Example: if indices 0 and 3 both
        /// sit at (1,1,1) with normals (1,0,0) and (0,1,0), both become about (0.707,0.707,0).
        /// </summary>
        public static List<Vector3> SmoothNormals(List<Vector3> vertices, List<Vector3> normals)
        {
            var groups = vertices.Select((vertex, index) => new KeyValuePair<Vector3, int>(vertex, index))
                                .GroupBy(pair => pair.Key);

            // Copy, so the caller's normals list is left unchanged.
            List<Vector3> _smoothedNormals = new List<Vector3>(normals);

            foreach (var group in groups)
            {
                if (group.Count() == 1)
                    continue;

                Vector3 _normal = Vector3.zero;
                foreach (var position in group)
                {
                    _normal += normals[position.Value];
                }
                _normal.Normalize();
                foreach (var position in group)
                {
                    _smoothedNormals[position.Value] = _normal;
                }
            }

            return _smoothedNormals;
        }
    }

    [Serializable]
    public class OutlineDataFile : BaseFile, ISerializable
    {
        public enum Type { raw, processed }

        public Type outlineType;

        private const int __VERSION = 1;

        public List<OutlineData> data;

        public override float contentVersion
        {
            get
            {
                return __VERSION;
            }
        }

        public OutlineDataFile() { }
        /// <summary>
        /// Reads in the order GetObjectData writes: content version, then outline type, then the
        /// list laid out for that type.
        /// </summary>
        protected OutlineDataFile(SerializationInfo info, StreamingContext context)
        {
            SerializationReader sr = ReadBase(info, context);

            int version = sr.ReadInt32();
            outlineType = (Type)sr.ReadInt32();
            data = sr.ReadOutlineDataList(outlineType);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationWriter sw = WriteBase(info, context);

            sw.Write(__VERSION);
            sw.Write((int)outlineType);
            sw.Write(data, outlineType);

            sw.AddToInfo(info);
        }

        /// <summary>
        /// Writes nothing when data is empty; otherwise it creates the folder if needed and
        /// serializes one file whose header version is __VERSION and whose two type fields both
        /// come from the given type.
        /// </summary>
        public static void SaveAllOutlineData(string folder, string file, List<OutlineData> data, OutlineDataFile.Type type)
        {
            try
            {
                if (data.Count > 0)
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    OutlineDataFile _file = new OutlineDataFile()
                    {
                        type = type.ToString(),
                        active = true,
                        data = data,
                        typeOfClass = typeof(OutlineDataFile).FullName,
                        fileName = Path.GetFileName(file),
                        header = new SerializationHeader()
                        {
                            firstCreation = true,
                            version = __VERSION,
                            creationAuthor = "ZALRAZO",
                            lastAuthor = "ZALRAZO"
                        },

                        outlineType = type
                    };

                    _file.Serialize(file);
                }
            }
            catch (IOException)
            {

            }

        }

        /// <summary>
        /// A missing file yields a new OutlineDataFile whose data is null; an IOException while
        /// reading, or a file that holds another class, yields null.
        /// </summary>
        public static OutlineDataFile LoadOutlineData(string file)
        {
            OutlineDataFile data = null;
            try
            {
                if (!File.Exists(file))
                {
                    return new OutlineDataFile();
                }

                data = DeserializeBase(file) as OutlineDataFile;
            }
            catch (IOException)
            {

            }

            return data;
        }
    }

    public static class OutlineDataExtension
    {
        public static List<OutlineData> ReadOutlineDataList(this SerializationReader sr, OutlineDataFile.Type type)
        {
            int outlineSize = sr.ReadInt32();
            // A negative count is read as a null list.
            if (outlineSize < 0)
                return null;

            List<OutlineData> _outlines = new List<OutlineData>(outlineSize);
            for (int i = 0; i < outlineSize; ++i)
            {
                _outlines.Add(sr.ReadOutlineData(type));
            }

            return _outlines;
        }

        public static OutlineData ReadOutlineData(this SerializationReader sr, OutlineDataFile.Type type)
        {
            // Only the lists for the given type are read, and the other lists stay null on the
            // returned struct.
            OutlineData _data = new OutlineData()
            {
                guid = sr.ReadInt32(),
            };

            if(type == OutlineDataFile.Type.processed)
            {
                _data.smoothedNormals = sr.ReadVector3List();
            }
            else
            {
                _data.vertices = sr.ReadVector3List();
                _data.normals = sr.ReadVector3List();
            }

            return _data;
        }

        public static void Write(this SerializationWriter sw, List<OutlineData> outlineDatas, OutlineDataFile.Type type)
        {
            // The count comes first so that ReadOutlineDataList knows how many entries follow.
            sw.Write(outlineDatas.Count);

            for (int i = 0; i < outlineDatas.Count; ++i)
            {
                sw.Write(outlineDatas[i], type);
            }
        }

        public static void Write(this SerializationWriter sw, OutlineData outlineData, OutlineDataFile.Type type)
        {
            sw.Write(outlineData.guid);

            if(type == OutlineDataFile.Type.processed)
            {
                sw.Write(outlineData.smoothedNormals);
            }
            else
            {
                sw.Write(outlineData.vertices);
                sw.Write(outlineData.normals);
            }
        }
    }
}
