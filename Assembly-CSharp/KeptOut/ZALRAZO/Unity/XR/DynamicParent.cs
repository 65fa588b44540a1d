/*
 * Keeps one shared root Transform, a GameObject named "__DYNAMIC_ROOT", and creates it on demand.
 * The first DynamicParent constructed becomes the static instance. That instance's finalizer
 * destroys the root and clears the slot.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class DynamicParent
    {
        public static DynamicParent instance { get; private set;}

        private static Transform _root;
        public static Transform root
        {
            get
            {
                // The first read builds the instance, and the instance builds the root. Later
                // reads rebuild the root GameObject when IsComponentDestroyed reports it gone.
                if (instance == null)
                    new DynamicParent();
                else if( _root.IsComponentDestroyed() )
                    instance.SetupAnchor();
                
                return _root;
            }
        }

        public DynamicParent()
        {
            if (instance == null)
            {
                instance = this;
                SetupAnchor();
            }
        }

        ~DynamicParent()
        {
            if (!ReferenceEquals(instance, this))
                return;

            if( _root != null )
                Object.Destroy(_root.gameObject);

            instance = null;
        }


        internal void SetupAnchor()
        {
            if( _root.IsComponentDestroyed() )
                _root = new GameObject("__DYNAMIC_ROOT").transform;
        }
    }
}
