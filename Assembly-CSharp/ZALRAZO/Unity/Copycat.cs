using ZALRAZO.Core.Unity;
using System.Collections.Generic;
using ZALRAZO.Core.Unity.Utils;
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Copie un gameObject
    /// </summary>
    [AddComponentMenu("ZALRAZO/Copycat")]
    [ExecuteAlways]
    public class Copycat : CoreMonoBehaviour
    {
        #region Variables
        public GameObject reference;
        [SerializeField, HideInInspector]
        private GameObject _reference;

        /// <summary>
        /// Si le booléen est activé dans l'inspecteur, le mesh ne sera pas rendu au Start, pour ne pas avoir de doublons 
        /// quand le gameObject est présent dans l'éditeur.
        /// </summary>
        public bool deleteMeshAtStart = true;
        #endregion

        void Start()
        {
            // Only in play mode, so the copied mesh stays visible while editing but is not
            // duplicated at runtime.
            if (Application.isPlaying && deleteMeshAtStart)
            {
                DeleteMesh();
            }
        }

        void Update()
        {
            // Only in edit mode and only when the reference changes, so the copy is rebuilt once
            // per change rather than every frame.
            if (Application.isEditor && !Application.isPlaying && _reference != reference)
            {
                _reference = reference;
                // The old copy is removed before copying so that children do not pile up.
                DeleteMesh();
                CopyGameObjectFromTo(_reference, gameObject);
            }
        }

        private void DeleteMesh()
        {
            // On ne peut édit des enfants dans un foreach, donc on les ajoute à une variable temporaire
            List<GameObject> temporaryChildrenList = new List<GameObject>();
            // Children are collected first because destroying while enumerating the transform
            // changes the collection.
            foreach (Transform child in transform)
            {
                temporaryChildrenList.Add(child.gameObject);
            }
            // Ensuite, on les détruit
            temporaryChildrenList.ForEach(child =>
            {
                DestroyImmediate(child);
            });

            // Détruire le mesh et le mesh renderer
            MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                DestroyImmediate(meshRenderer);
            }

            MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                DestroyImmediate(meshFilter);
            }
        }

        public void CopyGameObjectFromTo(GameObject source, GameObject destination)
        {
            bool canCopy = source && destination;

            if (canCopy)
            {
                // Recreates the hierarchy as empty objects with local position and rotation
                // copied. Scale is not copied. Meshes are attached through MeshUtils at every
                // level.
                foreach (Transform child in source.transform)
                {
                    GameObject childObject = child.gameObject;
                    GameObject newChild = new GameObject(childObject.name);
                    newChild.transform.parent = destination.transform;
                    
                    newChild.transform.SetLocalPositionAndRotation(childObject.transform.localPosition, childObject.transform.localRotation);
                    CopyGameObjectFromTo(childObject, newChild);
                }

                MeshUtils.CopyMeshFromTo(source, destination);
            }
        }
    }
}
