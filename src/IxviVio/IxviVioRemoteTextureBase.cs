using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace IxviVio {
	public class IxviVioRemoteTextureBase : IxviVioBehaviour {
		/// <summary>
		/// The status.
		/// </summary>
		[HideInInspector]
		public LOAD_STATUS Status = LOAD_STATUS.EMPTY;
		/// <summary>
		/// The sub status.
		/// </summary>
		protected LOAD_SUB_STATUS SubStatus = LOAD_SUB_STATUS.FIND_CACHE;
		/// <summary>
		/// If the texture has a cache.
		/// </summary>
		protected bool HasCache = false;
		/// <summary>
		/// The code.
		/// </summary>
		protected int Code;
		/// <summary>
		/// The auto fit.
		/// </summary>
		public bool AutoFit;
		/// <summary>
		/// The url.
		/// </summary>
		public string Url;

		/// <summary>
		/// The custom headers.
		/// </summary>
		public Dictionary<string,string> RequestHeaders = new Dictionary<string, string>();
		/// <summary>
		/// The use cache.
		/// </summary>
		public bool UseCache = true;

		/// <summary>
		/// Delegate Load.
		/// </summary>
		public delegate void LoadDelegate(Texture2D Image, int Code);
		/// <summary>
		/// Delegate Error.
		/// </summary>
		/// <param name="Code">Code.</param>
		/// <param name="Message">Message.</param>
		public delegate void ErrorDelegate(int Code, string Message);

		/// <summary>
		/// Callbacks of the last Load call, kept for subclasses.
		/// </summary>
		protected LoadDelegate LastOnLoad;
		protected ErrorDelegate LastOnError;

		/// <summary>
		/// Creates a remote texture.
		/// </summary>
		public static void CreateTexture () {
			GameObject gameObject = new GameObject("RemoteTexture");
			gameObject.AddComponent<IxviVioRemoteTexture>();
		}

		/// <summary>
		/// Enum LOAD_STATUS
		/// </summary>
		public enum LOAD_STATUS {
			EMPTY,
			LOADING,
			PAUSED,
			LOADED,
			CANCELLED,
			ERROR
		}

		/// <summary>
		/// Enum LOAD_SUB_STATUS
		/// </summary>
		protected enum LOAD_SUB_STATUS {
			FIND_CACHE,
			REQUEST,
			WAITING_RESPONSE,
			ENDLOAD_CACHE,
			ENDLOAD_CACHE_ERROR,
			END_LOAD,
			END_LOAD_ERROR
		}

		/// <summary>
		/// Gets the image.
		/// </summary>
		/// <value>The image.</value>
		public Texture Image {
			// Looks up the RawImage on every access; throws if the object has no RawImage.
			get {
				return this.GetComponent<RawImage> ().texture;
			}
			set {
				this.GetComponent<RawImage> ().texture = value;
			}
		}

		public virtual void Start () {
			// Loads only at runtime and only when a Url was set beforehand.
			if (Application.isPlaying && !string.IsNullOrEmpty (Url)) {
				Load ();
			}
		}

		public void LoadForceCache () {
			LoadingForceCache (null, null);
		}

		public void LoadForceCache (string Url) {
			LoadForceCache (Url, null, null);
		}

		public void LoadForceCache (string Url, LoadDelegate OnLoad) {
			LoadForceCache (Url, OnLoad, null);
		}

		public void LoadForceCache (string Url, LoadDelegate OnLoad, ErrorDelegate OnError) {
			this.Url = Url;
			// Logs every forced-cache URL.
			Debug.Log ("place url -> " + this.Url);
			LoadingForceCache (OnLoad, OnError);
		}

		public void Load () {
			Loading (null, null);
		}

		public void Load (string Url) {
			Load (Url, null, null);
		}

		public void Load (string Url, LoadDelegate OnLoad) {
			Load (Url, OnLoad, null);
		}

		public void Load (string Url, LoadDelegate OnLoad, ErrorDelegate OnError) {
			this.Url = Url;
			Loading (OnLoad, OnError);
		}

		public void Load (LoadDelegate OnLoad) {
			Load (OnLoad, null);
		}

		public void Load (LoadDelegate OnLoad, ErrorDelegate OnError) {
			Loading (OnLoad, OnError);
		}

		public virtual void Stop () {
		}

		public virtual void Pause () {
		}

		public virtual void Resume () {
		}

		/// <summary>
		/// Empty here; subclasses do the actual fetch and cache work.
		/// </summary>
		protected virtual void Loading (LoadDelegate OnLoad, ErrorDelegate OnError) {
		}

		protected virtual void LoadingForceCache (LoadDelegate OnLoad, ErrorDelegate OnError) {
		}
		
		/// <summary>
		/// Returns the MD5 of the UTF-8 bytes of the input as 32 lowercase hex characters; an empty
		/// string still hashes to a full 32 characters.
		/// </summary>
		public string MD5 (string strToEncrypt) {
			UTF8Encoding ue = new UTF8Encoding ();
			byte[] bytes = ue.GetBytes (strToEncrypt);
			
			// hash bytes
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider ();
			byte[] hashBytes = md5.ComputeHash (bytes);
			md5.Clear ();
			
			// Convert the hashed bytes to a string (base 16)
			string hashString = string.Empty;
			
			for (int i = 0; i < hashBytes.Length; i++) {
				// PadLeft keeps each byte at two digits, so a byte of 10 becomes "0a" instead of
				// "a" and the total length stays 32.
				hashString += Convert.ToString (hashBytes [i], 16).PadLeft (2, '0');
			}
			
			return hashString.PadLeft (32, '0');
		}

		/// <summary>
		/// Scales the transform to keep the image proportion inside its box.
		/// </summary>
		public void DoAutoFit () {
			// Reads Image, so a RawImage with a texture must be present before this is called.
			Debug.Log ("Do auto fit " + Image.width + "x" + Image.height);
			// Width over height; a 200x100 image gives 2.0. A zero image height yields infinity or
			// NaN rather than an exception.
			float imgProportion = 1f*Image.width/Image.height;
			float boxProportion = 1f*this.transform.GetComponent<RectTransform>().rect.width/this.transform.GetComponent<RectTransform>().rect.height;
			if (imgProportion>boxProportion) {
				// Image is wider than the box: width is kept and height shrinks. Image 2.0 in box
				// 1.0 gives a Y scale of 0.5.
				this.transform.localScale = new Vector3(1f, boxProportion/imgProportion, 1f);
			} else if (imgProportion<boxProportion) {
				// Image is narrower than the box: height is kept and width shrinks. When
				// proportions match, the scale is left unchanged.
				this.transform.localScale = new Vector3(imgProportion/boxProportion, 1f, 1f);
			}
		}
	}
}
