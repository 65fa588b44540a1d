/*
 * Identifies a favourite by its target and product name, and reads or writes that pair as JSON.
 * Equality and hashing both use only these two fields, so two separately built instances for the
 * same product match in collections.
 */
using System;

using ZALRAZO.Unity;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Launcher
{
    public class FavoriteItem
    {
        public Target target;
        public string productName;

        public FavoriteItem(JSONNode node)
        {
            try
            {
                // Enum.Parse is case-sensitive here and throws on an unknown name; the exception
                // is logged, and the item keeps the default target and a null product name.
                this.target = (Target)Enum.Parse(typeof(Target), node["target"].value.ToString());
                this.productName = node["productName"].value.ToString();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        public FavoriteItem(Target target, string productName)
        {
            this.target = target;
            this.productName = productName;
        }

        public void ToJSON(JSONNode rootNode)
        {

            // Writes into the child named "entry" of the given node, not into rootNode itself.
            JSONClass entryNode = rootNode["entry"].AsObject;

            entryNode["target"].AsString = this.target.ToString();
            entryNode["productName"].AsString = this.productName;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            FavoriteItem favoriteItem = obj as FavoriteItem;
            if (favoriteItem == null)
            {
                return false;
            }

            // Product names are compared with ordinal, case-sensitive string equality.
            return this.target == favoriteItem.target && this.productName == favoriteItem.productName;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the two field hashes with the 17/23 multiply-add pattern; unchecked
                // lets the multiplication wrap instead of throwing in a checked build.
                int hash = 17;
                hash = hash * 23 + this.target.GetHashCode();
                hash = hash * 23 + this.productName.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            return $"{this.target.ToString()} {this.productName}";
        }
    }
}
