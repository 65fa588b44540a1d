using UnityEngine;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 1591
namespace ZALRAZO.Unity
{
    using ZALRAZO.Core.Unity.Serialization;

    /// <summary>
    /// struct to store the information of a mesh to apply the cell shader
    /// </summary>
    [System.Serializable]
    public struct OutlineData : System.IEquatable<OutlineData>
    {
        public int guid;
        public List<Vector3> vertices;
        public List<Vector3> normals;
        public List<Vector3> smoothedNormals;

        public override bool Equals(object obj)
        {
            // Equality and hash use only guid, so two entries with the same guid but different
            // meshes count as equal.
            return obj is OutlineData && Equals((OutlineData)obj);
        }

        public bool Equals(OutlineData od)
        {
            return guid == od.guid;
        }

        public override int GetHashCode()
        {
            return guid;
        }

        public OutlineData(int guid, List<Vector3> smoothedNormals)
        {
            this.guid = guid;
            this.smoothedNormals = smoothedNormals;

            vertices = new List<Vector3>();
            normals = new List<Vector3>();
        }

        public OutlineData(int guid, List<Vector3> vertices, List<Vector3> normals)
        {
            this.guid = guid;
            this.smoothedNormals = new List<Vector3>();
            this.vertices = vertices;
            this.normals = normals;
        }

        public void SetSmoothedNormals(List<Vector3> smoothedNormals)
        {
            this.smoothedNormals = smoothedNormals;
        }

        /// <summary>
        /// Smooth the normals of a set of vertices where we can have multiple normals for one vertex. This is very common on three where the backsurface could have a separate normal
        /// than its front face. 
        /// </summary>
        /// <param name="vertices">the vertices of our mesh</param>
        /// <param name="normals">the normals</param>
        /// <returns>the smoothed normals</returns>
        public static List<Vector3> SmoothNormals(List<Vector3> vertices, List<Vector3> normals)
        {
            // Vertices are grouped by exact Vector3 equality, so positions that differ by float
            // noise stay separate.
            var grouped = vertices.Select((vertex, index) => new KeyValuePair<Vector3, int>(vertex, index)).GroupBy(pair => pair.Key); //we convert to a grouping where the key is the point and the value the index of that vertex.
            // Starts as a copy so single vertices keep their original normal and the input list is
            // not modified.
            var SmoothedNormals = new List<Vector3>(normals); //where we will save our smoothed normals
            foreach (IGrouping<Vector3, KeyValuePair<Vector3, int>> group in grouped)
            {
                if (group.Count() != 1) //if count is 1 we wont calculate this point as it has no overlapping point.
                {
                    Vector3 meanNormal = Vector3.zero;
                    foreach(KeyValuePair<Vector3, int> pair in group)
                    {
                        // Normals are summed without weighting; opposite normals can sum to zero,
                        // and normalizing a zero vector leaves it zero.
                        meanNormal += normals[pair.Value];
                    }
                    meanNormal.Normalize();
                    foreach (KeyValuePair<Vector3, int> pair in group)
                    {
                        // Every duplicate of the position gets the same normal, which keeps the
                        // outline unbroken at hard edges.
                        SmoothedNormals[pair.Value] = meanNormal;
                    }
                }
            }
            return SmoothedNormals;
        }
    }

    /// <summary>
    /// The file of the data of all outline data. 
    /// </summary>
    [System.Serializable]
    public class OutlineDataFile : BaseFile, System.Runtime.Serialization.ISerializable
    {
        public enum Type
        {
            raw,
            processed
        }

        /// <summary>
        /// Written into the stream; the reader reads it back but does not branch on it.
        /// </summary>
        const int __VERSION = 1;
        /// <summary>
        /// the version of the file
        /// </summary>
        public override float contentVersion
        {
            get
            {
                return __VERSION;
            }
        }

        /// <summary>
        /// If the data is only raw or processed.
        /// </summary>
        public Type outlineType;

        /// <summary>
        /// List of outline data unrepeated 
        /// </summary>
        public List<OutlineData> data;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public OutlineDataFile()
        {

        }

        /// <summary>
        /// Constructor from file
        /// </summary>
        /// <param name="info"> data</param>
        /// <param name="context"> context of the serializationn</param>
        protected OutlineDataFile(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            SerializationReader sr = ReadBase(info, context);
            int version = sr.ReadInt32();
            outlineType = (Type)sr.ReadInt32();
            // Must read in the same order GetObjectData writes: base, version, type, then list.
            data = sr.ReadOutlineDataList(outlineType);
        }

        /// <summary>
        /// Get the data to perform the serializacion of the file
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            SerializationWriter bw = WriteBase(info, context);
            bw.Write(__VERSION);
            bw.Write((int)outlineType);

            bw.Write(data, outlineType);

            bw.AddToInfo(info);
        }

        /// <summary>
        /// Save the file to disk. This is fast.
        /// </summary>
        /// <param name="folder">the folder where we want to store</param>
        /// <param name="file">the filename with the file to store</param>
        /// <param name="data">the outline data to store</param>
        /// <param name="type">The outline type, if its procesed or not</param>
        public static void SaveAllOutlineData(string folder, string file, List<OutlineData> data, Type type)
        {
            try
            {
                // An empty list writes no file at all, so an older file on disk is left unchanged.
                if (data.Count > 0)
                {
                    if (System.IO.Directory.Exists(folder) == false)
                    {
                        System.IO.Directory.CreateDirectory(folder);
                    }

                    OutlineDataFile outlineData = new OutlineDataFile
                    {
                        type = type.ToString(),
                        active = true,
                        data = data,
                        typeOfClass = typeof(OutlineDataFile).FullName,
                        fileName = System.IO.Path.GetFileName(file),
                        header = new SerializationHeader
                        {
                            firstCreation = true,
                            version = __VERSION,
                            creationAuthor = "ZALRAZO",
                            lastAuthor = "ZALRAZO",
                        },
                        outlineType = type              
                    };

                    outlineData.Serialize(file);
                }
            }
            catch (System.IO.IOException)
            {
                // sometimes can fire because the file is locked, not a big problem
            }
        }

        /// <summary>
        /// Loads the outline data with the concrete path. Returns an empty file if it does not exist and null if it can not be read
        /// </summary>
        /// <param name="file">the absolute file path of the file</param>
        /// <returns>the loaded outline data file</returns>
        public static OutlineDataFile LoadOutlineData(string file)
        {
            OutlineDataFile outlineData = null;

            try
            {
                // A missing file yields an empty instance with null data, while an IO failure or
                // wrong type yields null.
                if (System.IO.File.Exists(file) == false)
                    return new OutlineDataFile();

                object obj = DeserializeBase(file);

                outlineData = obj as OutlineDataFile;
            }
            catch (System.IO.IOException)
            {
                // sometimes can fire because the file is locked, not a big problem
            }
            return outlineData;
        }

    }

    /// <summary>
    /// Extension to have a tradeoff for the Serialization Reader and Serialization Writer with the Outline Data classes
    /// </summary>
    public static class OutlineDataExtension
    {
        /// <summary>
        /// Creates a list of OutlineData from the file.
        /// </summary>
        /// <param name="sr">Serialization reader of the file</param>
        /// <param name="type">outline data type</param>
        /// <returns>the loaded list of outline data</returns>
        public static List<OutlineData> ReadOutlineDataList(this SerializationReader sr, OutlineDataFile.Type type)
        {
            int count = sr.ReadInt32();
            // A negative count is read as a null list rather than an empty one.
            if (count < 0)
                return null;
            List<OutlineData> list = new List<OutlineData>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(sr.ReadOutlineData(type));
            }
            return list;
        }

        /// <summary>
        /// Creates one outline data from the file
        /// </summary>
        /// <param name="sr">Serialization reader of the file</param>
        /// <param name="type">outline data type</param>
        /// <returns>the loaded outline data</returns>
        public static OutlineData ReadOutlineData(this SerializationReader sr, OutlineDataFile.Type type)
        {
            OutlineData data = new OutlineData();
            data.guid = sr.ReadInt32();
            // Processed entries store only smoothed normals; raw entries store vertices and
            // normals. The type passed must match the one used to write the file.
            if (type == OutlineDataFile.Type.processed)
            {
                data.smoothedNormals = sr.ReadVector3List();
            }
            else
            {
                data.vertices = sr.ReadVector3List();
                data.normals = sr.ReadVector3List();
            }
            return data;
        }

        /// <summary>
        /// Storward a list of outline data on a writer
        /// </summary>
        /// <param name="sw">Serialization writer </param>
        /// <param name="outlineDatas">the outline datas</param>
        /// <param name="type">outline data type</param>
        public static void Write(this SerializationWriter sw, List<OutlineData> outlineDatas, OutlineDataFile.Type type)
        {
            // The count is written before the items; a null list throws here rather than writing
            // the negative count the reader accepts.
            sw.Write(outlineDatas.Count);
            for (int i = 0; i < outlineDatas.Count; i++)
            {
                sw.Write(outlineDatas[i], type);
            }
        }

        /// <summary>
        /// Store one outline data based on the type of the outline data 
        /// </summary>
        /// <param name="sw">serialization writer</param>
        /// <param name="outlineData">the outline data</param>
        /// <param name="type">the outline data type</param>
        public static void Write(this SerializationWriter sw, OutlineData outlineData, OutlineDataFile.Type type)
        {
            sw.Write(outlineData.guid);
            if (type == OutlineDataFile.Type.processed)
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
