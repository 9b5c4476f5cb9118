/*
 * Base Unity component for loading an AssetBundle from a URL, holding the URL, request headers,
 * cache flag and load status. The public Load and LoadForceCache overloads store a URL when one is
 * given and pass the callbacks to the virtual Loading or LoadingForceCache, which are empty here
 * and left to subclasses. Setting Asset places the bundle's main asset in the scene as a child.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace IxviVio
{
	public class IxviVioRemoteAssetBase : IxviVioBehaviour
	{
		public delegate void LoadDelegate(AssetBundle Asset,int Code);
		public delegate void ErrorDelegate(int Code, String Message);

		public Dictionary<String, String> RequestHeaders = new Dictionary<String,String> ();
		public String Url;
		
		public bool UseCache = true;
		
		[HideInInspector]
		public LOAD_STATUS Status = LOAD_STATUS.EMPTY;
		
		public enum LOAD_STATUS
		{
			EMPTY
			,LOADING
			,PAUSED
			,LOADED
			,CANCELLED
			,ERROR
		}
		protected enum LOAD_SUB_STATUS
		{
			FIND_CACHE
			,REQUEST
			,WAITING_RESPONSE
			,ENDLOAD_CACHE
			,ENDLOAD_CACHE_ERROR
			,END_LOAD
			,END_LOAD_ERROR
			
		}
		protected LOAD_SUB_STATUS SubStatus = LOAD_SUB_STATUS.FIND_CACHE;

		/// <summary>
		/// Applied as the local scale of the object created when Asset is set.
		/// </summary>
		public Vector3 scale;
		private AssetBundle assetBundle;

		public static void CreateAsset()
		{
			GameObject go = new GameObject("RemoteAsset");
			go.AddComponent<IxviVioRemoteAsset>();			  

		}	
		public AssetBundle Asset{
			get{
				return assetBundle;
			}
			// Stores the bundle, instantiates its main asset as a child, moves it to world
			// position (0, -2, 0) and scales it by scale; the value and its main asset must both
			// be set.
			set{
				assetBundle = value;
				GameObject obj = Instantiate(value.mainAsset as GameObject);
				obj.transform.SetParent(gameObject.transform);
				obj.transform.position = new Vector3(0f, -2f, 0f);
				obj.transform.localScale = scale;

			}
		
		}

		protected bool HasCache = false;		
		protected int Code = 0;

		protected LoadDelegate LastOnLoad = null;
		protected ErrorDelegate LastOnError = null;
		public virtual void Start()
		{
			// Only starts a load in play mode, and only when Url is already filled in.
			if(Application.isPlaying)
			{
				if(!string.IsNullOrEmpty(Url))
					Load();
			}
		}
		public void LoadForceCache()
		{
			// Keeps whatever Url the field already holds.
			LoadingForceCache(null, null);
		}
		public void LoadForceCache(String Url)
		{
			LoadForceCache(Url, null, null);
		}
		public void LoadForceCache(String Url, LoadDelegate OnLoad)
		{
			LoadForceCache(Url, OnLoad, null);
		}
		public void LoadForceCache(string Url, LoadDelegate OnLoad, ErrorDelegate OnError)
		{
			this.Url = Url;
			Debug.Log("place url -> "+this.Url);
			LoadingForceCache(OnLoad, OnError);
		}
		public void Unload()
		{
			// Passing true also unloads objects already loaded from the bundle; Asset must have
			// been set first.
			Asset.Unload(true);
		}

		public void Load()
		{			
			Loading(null, null);
		}
		
		public void Load(string Url)
		{
			Load(Url, null, null);
		}

		public void Load(string Url, LoadDelegate OnLoad)
		{
			Load(Url, OnLoad, null);
		}
		
		public void Load(string Url, LoadDelegate OnLoad, ErrorDelegate OnError)
		{
			this.Url = Url;
			Loading(OnLoad, OnError);
		}
		
		public void Load(LoadDelegate OnLoad)
		{
			Load(OnLoad, null);
		}
		
		public void Load(LoadDelegate OnLoad, ErrorDelegate OnError)
		{
			Loading(OnLoad, OnError);
		}		
		public virtual void Stop()
		{

		}
		public virtual void Pause()
		{

		}
		public virtual void Resume()
		{

		}
		/// <summary>
		/// Subclass hook that does the actual load; overloads that take no URL reach it with the
		/// current Url.
		/// </summary>
		protected virtual void Loading(LoadDelegate OnLoad, ErrorDelegate OnError)
		{

		}
		protected virtual void LoadingForceCache(LoadDelegate OnLoad, ErrorDelegate OnError)
		{
			
		}
		public string MD5(string strToEncrypt)
		{
			UTF8Encoding ue = new UTF8Encoding();
			byte[] bytes = ue.GetBytes(strToEncrypt);
			
			// hash bytes
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hashBytes = md5.ComputeHash(bytes);
			md5.Clear();
			
			// Convert the hash bytes to a string (base 16)
			string hashString = "";
			
			for (int i = 0; i < hashBytes.Length; i++)
			{
				// Each hash byte becomes two lowercase hex digits, so byte 10 gives "0a"; the 16
				// bytes make 32 characters, so the final padding leaves the length unchanged.
				hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
			}
			
			return hashString.PadLeft(32, '0');
		}
	}
}
