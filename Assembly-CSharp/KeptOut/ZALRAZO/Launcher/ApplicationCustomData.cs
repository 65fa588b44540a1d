using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.Manifest;
using ZALRAZO.Utils.JSON;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
#if !UNITY_EDITOR
	using System.Diagnostics;
#endif

namespace ZALRAZO.Launcher
{
	public class Tag
	{
		public bool isSecondary { get; set; }

		public GameObject gameObject { get; private set; }
        public GameObject outline { get; private set; }
        public Button closeButton { get; private set; }
        public Button button { get; private set; }
		public string tag { get; set; }
		public List<string> productReferences { get; private set; }

        bool _currentlySelected;
        public bool currentlySelected {
			get {
                return _currentlySelected;
            }
            internal set {

                if(_currentlySelected != value){
                    _currentlySelected = value;
                    if(outline !=null){
                        outline.SetActive(_currentlySelected);
                        outline.GetIComponent<ZALRAZO.Unity.XR.UI.UIStretchToParent>().Stretch();
                    }
                    if(gameObject!=null){
                    if(_currentlySelected == false){
                        gameObject.GetComponent<Image>().color = new Color(0.1792453f, 0.1792453f, 0.1792453f);
							gameObject.GetComponentInChildren<ZALRAZO.Unity.ITextMeshProUGUI_Wrapper>().color = Color.white;
					}
					else{
						gameObject.GetComponent<Image>().color = Color.white;
							gameObject.GetComponentInChildren<ZALRAZO.Unity.ITextMeshProUGUI_Wrapper>().color = Color.black;


                    }
                    }
                }
            }
        }

		public Tag(string tag,string productReference, GameObject gameObject, bool isSecondary )
		{
			this.tag = tag;
			this.isSecondary = isSecondary;
			if (gameObject != null)
			{
				// Desactivate close button
				this.closeButton = gameObject.transform.GetChild(1).GetComponent<Button>();
				this.closeButton.gameObject.SetActive(isSecondary);
				this.closeButton.onClick.AddListener(OnClickClose);
				// Desactivate outline
				outline = gameObject.transform.GetChild(3).gameObject;
				outline.SetActive(false);
				// Catch button
				this.button = gameObject.GetComponent<Button>();
			}

			productReferences = new List<string>(10);
			if(!string.IsNullOrEmpty(productReference))
                productReferences.Add(productReference);

			this.gameObject = gameObject;
		}

		public void AddProductReference(string productReference)
		{
            productReferences.Add(productReference);
		}

		void OnClickClose()
		{
			this.gameObject.SetActive(false);
			ZALRAZO.Unity.XR.UI.UIStretchToParent.PropagateToChildren(this.gameObject.transform.parent);
			currentlySelected = false;
			ZALRAZO.Unity.XR.NotifyManager.SendMessage(null, "TAG_EVENT");
		}
	}

	internal class FavoriteItem
	{
		public Target target;
		public string productName;

		public FavoriteItem(JSONNode node)
		{
			try
			{
				target = (Target)Enum.Parse(typeof(Target), node["target"].value.ToString());
				productName = node["productName"].value.ToString();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public FavoriteItem(Target target, string productName)
		{
			this.target = target;
			this.productName = productName;
		}

		public void ToJSON(JSONNode rootNode)
		{
			JSONNode node = rootNode["entry"].AsObject;
			node["target"].AsString = target.ToString();
			node["productName"].AsString = productName;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (obj == this)
				return true;

			FavoriteItem o = obj as FavoriteItem;
			if (o == null)
				return false;

			return target == o.target && productName == o.productName;
		}

		public override int GetHashCode()
		{
			int hash = 17;
			hash =
				hash * 23 + target.GetHashCode();
				hash = hash * 23 + productName.GetHashCode();
			return hash;
		}

		public override string ToString()
		{
			return string.Format("{0} {1}", target.ToString(), productName);
		}
	}


    public class ResourceItem : ApplicationEntryBase {
		
		public Target system { get; private set; } = Target.Unknown;
		public ResourceType resourceType {get; private set;}

		public ResourceItem(){}


		public static ResourceItem FromJSON(JSONNode parent)
        {
			if (parent == null) return new ResourceItem();

			ResourceItem tmp = new ResourceItem()
			{
				name = parent["name"],

				type = Unity.XR.Manifest.Data.Type.Resource,
				latestVersions = new Dictionary<Target, Release>(5),
				isSoon = parent["isSoon"].AsBool,
				isFree = parent["isFree"].AsBool
			};

			tmp.LoadImagesFromJSON(parent);

			JSONNode tags = parent["tags"].AsArray;
			tmp.tags = new Tag[tags.count];
            for (int j = 0; j < tags.count; j++)
            {
                JSONClass node = tags[j].AsObject;
                string valTag = node["tag"].value.ToString();
                bool valSecondary = node["isSecondary"].AsBool;

				tmp.tags[j] = new Tag(valTag, null, null, valSecondary);
			}

			JSONNode releases = parent["releases"].AsArray;
			Release latestRelease = null;
			for (int j = 0; j < releases.count; j++)
			{
				Release release = Release.FromJSON(releases[j].AsObject);
				if (tmp.latestVersions.ContainsKey(release.target))
				{
					if (LauncherStatic.CompareVersions(tmp.latestVersions[release.target].version, release.version) == -1)
					{
						tmp.latestVersions[release.target] = release;
						latestRelease = release;
					}
				}
				else
				{
					tmp.latestVersions.Add(release.target, release);
					latestRelease = release;
				}
			}

			ResourceType resType;
			if (latestRelease != null)
			{

				if(Enum.TryParse(latestRelease.build, true, out resType))
				{
					tmp.resourceType = resType;
				}
			}
			
			Match m;

			
			m = Regex.Match(tmp.name, @"(?<ref>.*)\[(?<name>.*)\]");
			if (m.Success)
			{
				tmp.reference = m.Groups["ref"].Value.ToLower();
				tmp.name = m.Groups["name"].Value;
			}

			
			m = Regex.Match(tmp.reference ?? string.Empty, @"\{(?<val>\D*)\}");
			if (m.Success)
			{
				Target wanted;
				if(Enum.TryParse(m.Groups["val"].Value, true, out wanted))
				{
					tmp.system = wanted;
				}
			}

			return tmp;
        }
    }

	public class Release{
		public string fullVersion {get; private  set;}
		public string version{get; internal set;}
		public string preRelease {get; private set;}
		public string build {get; private set;}
		public Target target{get; internal set;}
		public string downloadURL {get; private set;}
		public string lastDate {get; private set;}
		public Release() { 
			version = "0.0.0"; 
			downloadURL = string.Empty;
		}

		public static Release FromJSON(JSONNode rootNode)
		{
			Release tmp = new Release();

			JSONNode node = rootNode["version"].AsObject;
			tmp.fullVersion = node["string"];
			tmp.version = string.Format("{0}.{1}.{2}",node["major"].AsInt, node["minor"].AsInt, node["patch"].AsInt);
			tmp.build = node["build"];

			Target v;
			if(Enum.TryParse(tmp.build, true, out v)){
				tmp.target = v;
			}
			else{
				tmp.target = Target.Resources;
			}

			tmp.lastDate = rootNode["date"];
			tmp.downloadURL = rootNode["url"];

			

			return tmp;
		}
	}

	public abstract class ApplicationEntryBase{

		public string name { get; set; }
		public string reference {get; internal set;}
		public Unity.XR.Manifest.Data.Type type { get; set; }
		
		
		public Tag[] tags{get; protected set;}

		public Dictionary<Target, Release> latestVersions {get; set;}
		
		public bool isSoon {get; protected set;}

		public bool isFree {get; protected set;}
		public int applicationID {get; set;} = -1;

		public UnityEngine.Sprite mainImage { get; private set; }
		public UnityEngine.Sprite pictoImage { get; private set; }

		public UnityEngine.Sprite cornerImage { get; private set; }
		public List<UnityEngine.Sprite> tooltipImages { get; private set; }
		public UnityEngine.Sprite qrCode { get; private set; }

		string _image64, _pictoImage64, _cornerImage;
		List<string> _tooltipImages64;
		string _qrCodeString;

		protected void LoadImagesFromJSON(JSONNode parent){
			//Get Images
			_image64 = parent["image"];
			_pictoImage64 = parent["pictogramImage"];
			_cornerImage = parent["cornerImage"];
			JSONNode jsonImages = parent["tooltipImages"].AsArray;
			_tooltipImages64 = new List<string>();
			for (int i = 0; i < jsonImages.count; i++)
			{
					var imageNode = jsonImages[i].AsObject;
					if (imageNode["name"].value.ToLower() == "qrcode")
					{
						_qrCodeString = imageNode["image"].value.ToString();
					}
					else
					{
						_tooltipImages64.Add(imageNode["image"].value.ToString());
					}
			}
		}

		public IEnumerator LoadImages(){
			//Main Image
			if (!string.IsNullOrEmpty(_image64) && _image64 != "false")
			{
				
				byte[] pngBytes = Convert.FromBase64String(_image64);
				var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				texture.LoadImage(pngBytes);
				yield return null;
				mainImage = LauncherStatic.CreateSprite(texture);
				yield return null;
				_image64 = null;
			}

			//Picto
			if (!string.IsNullOrEmpty(_pictoImage64) && _pictoImage64 != "false")
			{
				byte[] pngBytes = Convert.FromBase64String(_pictoImage64);
				Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				texture.LoadImage(pngBytes);
				yield return null;
				pictoImage = LauncherStatic.CreateSprite(texture);
				yield return null;
				_pictoImage64 = null;
			}

			//Corner Image
			if (!string.IsNullOrEmpty(_cornerImage) && _cornerImage != "false")
			{
				byte[] pngBytes = Convert.FromBase64String(_cornerImage);
				Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				texture.LoadImage(pngBytes);
				yield return null;
				cornerImage = LauncherStatic.CreateSprite(texture);
				yield return null;
				_cornerImage = null;
			}

			//QrCode app
			if (!string.IsNullOrEmpty(_qrCodeString) && _qrCodeString != "false")
			{
				byte[] pngBytes = Convert.FromBase64String(_qrCodeString);
				Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				texture.LoadImage(pngBytes);
				yield return null;
				qrCode = LauncherStatic.CreateSprite(texture);
				yield return null;
				_qrCodeString = null;
			}

			tooltipImages = new List<Sprite>(_tooltipImages64.Count);
			for (int i = 0; i < _tooltipImages64.Count; i++)
            {
				if (!string.IsNullOrEmpty( _tooltipImages64[i]) && _tooltipImages64[i] != "false")
				{
					byte[] pngBytes = Convert.FromBase64String( _tooltipImages64[i]);
					Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
					if (texture.LoadImage(pngBytes))
					{
						tooltipImages.Add(LauncherStatic.CreateSprite(texture));
					}
				}
				if (i % 2 == 0)
					yield return null;
			}
			_tooltipImages64.Clear();
		}

		public override string ToString()
		{
			return string.Format("{0} => {1}", name, reference);
		}
	}

    public class ApplicationCustomData
    {

		public const int __VERSION = 1;
	  

		public ApplicationCustomData() { 
			applications = new List<Entry>();
			resources = new List<ResourceItem>();
		} 

		public int version{get; private set;}

		public List<Entry> applications { get; private set; }

		public List<ResourceItem> resources {get; private set;}

		public static ApplicationCustomData FromJSON(JSONNode rootNode)
        {
            ApplicationCustomData tmp = new ApplicationCustomData();
            JSONNode node = rootNode["result"].AsObject;
			tmp.version = node["version"].AsInt;

            JSONNode applications = node["applications"].AsArray;
            for (int i = 0; i<applications.count; i++)
            {
                tmp.applications.Add(Entry.FromJSON(applications[i].AsObject));
            }

			applications = node["resources"].AsArray;
            for (int i = 0; i < applications.count; i++)
            {
                ResourceItem resItem = ResourceItem.FromJSON(applications[i].AsObject);
				
                tmp.resources.Add(resItem);
			}
            return tmp;
		}

		public IEnumerator LoadImages()
		{
			for (int i = 0; i < this.applications.Count; i++)
			{
				ZALRAZO.Unity.XR.NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT", $"Création du cache...Chargement des images des applications {i + 1}/{applications.Count}");
				yield return this.applications[i].LoadImages();
			}

			for (int i = 0; i < this.resources.Count; i++)
			{
				ZALRAZO.Unity.XR.NotifyManager.SendMessage(null, "UPDATE_LOADING_TEXT", $"Création du cache...Chargement des images des ressources {i + 1}/{resources.Count}");
				yield return this.resources[i].LoadImages();
			}
		}

		public class Entry : ApplicationEntryBase{

			public string applicationDescription { get; set; }
			public string applicationWebsite { get; set; }

			public bool needLicense { get; private set; }
			public string shopLink {get; set;}
			
			
			public List<string> resources { get; private set; }

			public Dictionary<Target, string> installedVersions {get; private set;}

			public bool wait {get; private set;}

			public Dictionary<Target, string> manifestFiles {get; private set;}
			
			public string executeBefore {get; private set;}

			public string executeAfter {get; private set;}
			
			public string applicationPath {get; private set;}

			public string applicationParams{get; private set;}

			public string mainWindowName {get; private set;}

			public int windowHeight {get; private set;}
			public int windowWidth {get; private set;}

			public int windowX {get; private set;}
			public int windowY {get; private set;}
			
			
			public Entry()
			{
				resources = new List<string>();
					reference = "";
				shopLink = "";
				type = Unity.XR.Manifest.Data.Type.Zalrazo_Application;
				latestVersions = new Dictionary<Target, Release>(5);
                installedVersions = new Dictionary<Target, string>(5);
                manifestFiles = new Dictionary<Target, string>(5);

			}

			public void LoadDataFromManifest(Data manifest, Target target)
			{
				wait = manifest.wait;

				if (installedVersions.ContainsKey(target))
				{
					installedVersions[target] = manifest.applicationVersion;
				}
				else
				{
					installedVersions.Add(target, manifest.applicationVersion);
				}
				executeAfter = manifest.executeAfter;
				executeBefore = manifest.executeBefore;

				if (manifestFiles.ContainsKey(target))
				{
					manifestFiles[target] = manifest.manifestFile;
				}
				else
				{
					manifestFiles.Add(target, manifest.manifestFile);
				}

				type = manifest.type;
				applicationPath = manifest.applicationPath;
				applicationParams = manifest.applicationParams;
				mainWindowName = manifest.mainWindowName;
				windowHeight = manifest.windowHeight;
				windowWidth = manifest.windowWidth;
				windowX = manifest.windowX;
				windowY = manifest.windowY;
			}

			public void SetupDownloadURLs(Target target, string versionToForce)
			{
				if (!latestVersions.ContainsKey(target))
				{
					latestVersions.Add(target, new Release());
					latestVersions[target].version = versionToForce;
					latestVersions[target].target = target;
				}
			}


			public static Entry FromJSON(JSONNode parent)
			{
				Entry tmp = new Entry()
				{
					applicationID = parent["identifier"].AsInt,
					name = parent["productName"],
					applicationDescription = parent["productDescription"],
					applicationWebsite = parent["website"],

					type = (Unity.XR.Manifest.Data.Type)parent["type"].AsInt,

					
					isSoon = parent["isSoon"].AsBool,
					isFree = parent["isFree"].AsBool,

					reference = parent["name"].value,
					shopLink = parent["shopLink"],
					needLicense = parent["needLicense"].AsBool
				};

				tmp.LoadImagesFromJSON(parent);

				if (tmp.name.ToLower() == "false")
				{
					tmp.name = tmp.reference;
				}

            
				if (tmp.applicationDescription.ToLower() == "false")
				{
					tmp.applicationDescription = string.Empty;
				}
            
				Match m = Regex.Match(tmp.reference, @"(?<ref>.*)\[(?<name>.*)\]");
				if (m.Success)
				{
					tmp.reference = m.Groups["ref"].Value.ToLower();
					tmp.name = m.Groups["name"].Value;
				}
				else
				{
					tmp.reference = tmp.reference.ToLower();
				}


				JSONNode releases = parent["releases"].AsArray;
				for (int j = 0; j < releases.count; j++)
				{
					Release release = Release.FromJSON(releases[j].AsObject);
					if (tmp.latestVersions.ContainsKey(release.target))
					{
						if (LauncherStatic.CompareVersions(tmp.latestVersions[release.target].version, release.version) == -1)
						{
							tmp.latestVersions[release.target] = release;
						}
					}
					else
					{
						tmp.latestVersions.Add(release.target, release);
					}
				}
			

				JSONNode resources = parent["resources"].AsArray;
				for (int j = 0; j < resources.count; j++)
				{
					string resItem = resources[j].AsObject["name"];
					m = Regex.Match(resItem, @"(?<ref>.*)\[(?<name>.*)\]");
					if (m.Success)
					{
						resItem = m.Groups["ref"].Value.ToLower();
					}
					tmp.resources.Add(resItem);
				}


				JSONNode tags = parent["tags"].AsArray;
				tmp.tags = new Tag[tags.count + 1]; //Always add app itself as tag
				for (int j = 0; j < tags.count; j++)
				{
					JSONClass node = tags[j].AsObject;
					string valTag = node["tag"].value.ToString();
					bool valSecondary = node["isSecondary"].AsBool;
					
					tmp.tags[j] = new Tag(valTag, null, null, valSecondary);
					if (valTag.ToLower() == "outil")
                    {
						tmp.type = Unity.XR.Manifest.Data.Type.Tool;
					}
				}
				tmp.tags[tmp.tags.Length-1] = new Tag(tmp.name, null, null, true);
				return tmp;
			}
		}
    }
}
