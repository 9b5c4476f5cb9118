/*
 * Loads an AssetBundle from Url through Status and SubStatus steps that let Pause, Resume and Stop
 * act between them. With UseCache, ReadETag first reads a local tag file and sends its values as
 * conditional headers; a reply other than 200 then loads the bundle saved beside it, while a
 * successful download hands the bundle to the caller and, when Last-Modified is present, rewrites
 * both cache files. A failed request or cache read falls back to a bundle under
 * StreamingAssets/PreloadCache keyed by the same MD5(Url). Results reach callers through
 * LastOnLoad and LastOnError, and GetProgress reports whichever read is running.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Security.Cryptography;
using System.Linq;

namespace IxviVio{
	public class IxviVioRemoteAsset : IxviVioRemoteAssetBase{
		private WWW Res;
		private WWW ResCache;

		//Progress
		private bool progressCache = false;
		private bool progress = false;
		private WWW cachewww;
		public override void Stop(){
			// Only the pending network request is disposed here; the other steps check for
			// CANCELLED when they next run.
			if (Status == LOAD_STATUS.LOADING) {
				Status = LOAD_STATUS.CANCELLED;
				if (SubStatus == LOAD_SUB_STATUS.WAITING_RESPONSE) {
					Res.Dispose ();
					Res = null;
				}
			}
		}

		public override void Pause(){
			// Pausing only sets the flag; running coroutines finish their current step and leave
			// SubStatus at the point Resume continues from.
			if (Status == LOAD_STATUS.LOADING) {
				Status = LOAD_STATUS.PAUSED;
			}
		}

		public override void Resume(){
			if (Status == LOAD_STATUS.PAUSED) {
				Status = LOAD_STATUS.LOADING;
				// Continues from the interrupted step. For FIND_CACHE and WAITING_RESPONSE, the pending
				// ReadETag callback or _Loading proceeds by itself once the status is no longer PAUSED.
				switch(SubStatus){
				case LOAD_SUB_STATUS.FIND_CACHE:
				case LOAD_SUB_STATUS.WAITING_RESPONSE:
					break;
				case LOAD_SUB_STATUS.REQUEST:
					StartCoroutine (_Loading ());
					break;
				case LOAD_SUB_STATUS.ENDLOAD_CACHE_ERROR:
					EndLoadErrorFromCache ();
					break;
				case LOAD_SUB_STATUS.ENDLOAD_CACHE:
					EndLoadFromCache ();
					break;
				case LOAD_SUB_STATUS.END_LOAD:
					// The response arrived while paused. SubStatus is no longer REQUEST, so
					// _Loading skips creating a request and handles the existing Res.
					StartCoroutine (_Loading ());
					break;
				}
			}
		}
		protected override void Loading(LoadDelegate OnLoad, ErrorDelegate OnError){
			// Calls are ignored while a load is running or when Url is empty.
			if (!String.IsNullOrEmpty (Url) && Status != LOAD_STATUS.LOADING) {
				LastOnLoad = OnLoad;
				LastOnError = OnError;
				Status = LOAD_STATUS.LOADING;
				SubStatus = LOAD_SUB_STATUS.FIND_CACHE;
				if(UseCache){
					StartCoroutine (ReadETag (Url, (string Etag)=>{
						// The tag file holds the Last-Modified value on its first line and,
						// optionally, the ETag on its second, as WriteCache writes them.
						string[] Tags = Etag.Split('\n');
						RequestHeaders["If-Modified-Since"] = Tags[0];
						if(Tags.Length >= 2){
							RequestHeaders["If-None-Match"] = Tags[1];
						}
						// HasCache tells _Loading that a non-200 reply should be served from the
						// local bundle file.
						HasCache = true;
						SubStatus = LOAD_SUB_STATUS.REQUEST;
						// While paused, SubStatus REQUEST leaves the request to Resume.
						if(Status != LOAD_STATUS.PAUSED){
							StartCoroutine(_Loading());
						}
					},()=>{
						HasCache = false;
						SubStatus = LOAD_SUB_STATUS.REQUEST;
						if(Status != LOAD_STATUS.PAUSED){
							StartCoroutine(_Loading());
						}
					}));
				}
				else{
					SubStatus = LOAD_SUB_STATUS.REQUEST;
					StartCoroutine(_Loading());
				}
			}
		}
		
		private IEnumerator _Loading(){
			// When Resume re-enters in END_LOAD, this block is skipped and the already completed
			// Res is handled.
			if (SubStatus == LOAD_SUB_STATUS.REQUEST && Status != LOAD_STATUS.CANCELLED) {
				Res = new WWW (Url, null, RequestHeaders);
				if (!HasCache) {
					// Progress is reported only for downloads without a cached copy.
					progress = true;
				}
				Res.threadPriority = ThreadPriority.Low;
				SubStatus = LOAD_SUB_STATUS.WAITING_RESPONSE;
				yield return Res;
				if (!HasCache) {
					progress = false;
				}
			}
			if (Status != LOAD_STATUS.PAUSED) {
				if (Status == LOAD_STATUS.CANCELLED) {
					if (Res != null) {
						Res.Dispose ();
						Res = null;
					}
				} else {
					try {
						if (Res.responseHeaders.ContainsKey ("STATUS")) {
							// Takes the text after the first space and its first run of digits, so
							// "HTTP/1.1 304 Not Modified" gives 304.
							Code = int.Parse (Regex.Match (Res.responseHeaders ["STATUS"].Substring (Res.responseHeaders ["STATUS"].IndexOf (" ") + 1), "\\d+").Value, NumberFormatInfo.InvariantInfo);
						} else {
							Code = -1;
						}
						// Any code other than 200, including 304 or -1, switches to the cached
						// file whenever a tag file was found.
						if (Code != 200 && HasCache) {
							//if Cache
							Debug.Log ("usar cache!!!");
							StartCoroutine (LoadCache (Res.url, (WWW ResCache) => {
								this.ResCache = ResCache;

								SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE;
								if (Status != LOAD_STATUS.PAUSED) {
									EndLoadFromCache ();
								}

							}, () => {
								SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE_ERROR;
								if (Status != LOAD_STATUS.PAUSED) {
									EndLoadErrorFromCache ();
								}
							}));
						} else if (Res.error == null && Status == LOAD_STATUS.LOADING) {
							Asset = Res.assetBundle;
							if (LastOnLoad != null) {
								LastOnLoad.Invoke (Asset, Code);
							}
							// WriteCache reads Res.bytes and headers, so it must run before
							// Dispose.
							if (UseCache) {
								WriteCache (Res);
								Res.Dispose ();
								Res = null;
							} else {
								Res.Dispose ();
								Res = null;
							}
							Status = LOAD_STATUS.LOADED;
						} else if (Res.error != null) {
							// As after a failed cache read, Resume runs the preload fallback again.
							SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE_ERROR;
							EndLoadErrorFromCache ();
						}
					} catch (Exception e) {
						if (Res != null) {
							Res.Dispose ();
							Res = null;
						}
						OnErrorCB (Code, e.Message);
					}
				}
			} else {
				// The response arrived while paused; Resume handles it.
				SubStatus = LOAD_SUB_STATUS.END_LOAD;
			}
		}

		private void EndLoadFromCache(){
			if (Status != LOAD_STATUS.CANCELLED) {
				Asset = ResCache.assetBundle;
				if (LastOnLoad != null) {
					LastOnLoad.Invoke (Asset, Code);
				}
				Status = LOAD_STATUS.LOADED;
			}

			// Both requests are disposed whether or not the load was cancelled.
			if (Res != null) {
				Res.Dispose ();
				Res = null;
			}
			if (ResCache != null) {
				ResCache.Dispose ();
				ResCache = null;
			}
		}

		private void EndLoadErrorFromCache(){
			if (Status != LOAD_STATUS.CANCELLED) {
				LoadFromPreloadCacheAsync (Url, (AssetBundle Bundle, int Code) => {
					OnLoadCB (Bundle, Code);
				}, (int Code, string Message) => {
					OnErrorCB (this.Code, string.Empty);
				});
			}
			if (Res != null) {
				Res.Dispose ();
				Res = null;
			}
		}
		
		//Load From Cache
		private delegate void LoadCacheDelegate(WWW Res);
		private delegate void LoadCacheErrorDelegate();
		private IEnumerator LoadCache(string Url, LoadCacheDelegate OnLoad, LoadCacheErrorDelegate OnError){
			string LocalFile = "file://" + Application.temporaryCachePath + "/ixvivio." + MD5 (Url)+".unity3d";
			Debug.Log("load from -> file://" + Application.temporaryCachePath + "/ixvivio." + MD5 (Url)+".unity3d");
			cachewww = new WWW (LocalFile);
			progressCache = true;
			cachewww.threadPriority = ThreadPriority.Low;
			yield return cachewww;
			progressCache = false;
			if (String.IsNullOrEmpty (cachewww.error)) {
				// The request is passed on undisposed; _Loading keeps it as ResCache and
				// EndLoadFromCache disposes it.
				OnLoad (cachewww);
			} else {
				OnError();
			}
		}

		public float GetProgress(){
			// Returns the download's 0..1 progress, else the cache read's, else 0.
			if (progress) {
				return Res.progress;
			} else if (progressCache) {
				return cachewww.progress;
			} else {
				return 0;
			}
		}

		//GetCache
		private delegate void EtagDelegate(string Etag);
		private delegate void EtagErrorDelegate();
		private IEnumerator ReadETag(string Url, EtagDelegate OnLoad, EtagErrorDelegate OnError){
			string LocalFile = "file://" + Application.temporaryCachePath + "/ixvivio." + MD5 (Url)+".etag";
			WWW www = new WWW (LocalFile);
			www.threadPriority = ThreadPriority.Low;
			yield return www;
			if (String.IsNullOrEmpty (www.error)) {
				OnLoad(www.text);
			}
			else{
				OnError();
			}
			// Disposed only after the callback has read the text.
			www.Dispose ();
		}

		//WriteCache
		private delegate void WriteCacheDelegate();
		private void WriteCache(WWW Res){
			// Responses without Last-Modified are never cached, so the next load finds no tag file
			// and downloads in full.
			if (Res.responseHeaders.ContainsKey ("LAST-MODIFIED")) {
				string Path = Application.temporaryCachePath + "/ixvivio." + MD5 (Res.url);
				Debug.Log ("guardado en -> " + Application.temporaryCachePath + "/ixvivio." + MD5 (Res.url));
				string Etag = Res.responseHeaders ["LAST-MODIFIED"];
				if (Res.responseHeaders.ContainsKey ("ETAG")) {
					Etag += "\n" + Res.responseHeaders ["ETAG"];
				}
				File.WriteAllText (Path + ".etag", Etag);
				File.WriteAllBytes (Path + ".unity3d", Res.bytes);
			}
		}

		private void LoadFromPreloadCacheAsync(string Url, LoadDelegate OnLoad, ErrorDelegate OnError){
			// Without UseCache it reports 404 at once; otherwise the coroutine reports through
			// OnLoadCB or OnErrorCB.
			if (UseCache) {
				StartCoroutine (LoadFromPreloadCache(Url));
			} else {
				OnErrorCB(404,"Image not found");
			}
		}

		private IEnumerator LoadFromPreloadCache(string Url){
			string Path = "file://" + Application.streamingAssetsPath + "/PreloadCache/" + MD5 (Url) + ".unity3d";
			Debug.Log ("Load from preload cache: " + Path);
			WWW www = new WWW (Path);
			www.threadPriority = ThreadPriority.Low;
			yield return www;
			Debug.Log("Preload ended " + www.isDone+ " progress "+ www.progress+ " Status "+ Status +" "+this.Url);
			if(Status != LOAD_STATUS.CANCELLED){
				if (string.IsNullOrEmpty (www.error)) {
					Debug.Log("Has preload for "+this.Url);
					
					// A preload hit is reported with code 304.
					OnLoadCB(www.assetBundle,304);
				} else {
					Debug.Log("No preload for "+this.Url);
					OnErrorCB(404,"Image not found");
				}
			}
		}

		private void OnLoadCB(AssetBundle Bundle, int Code){
			Debug.Log("OnLoadCB "+Status +" " + Url);
			// Results arriving once the load is no longer LOADING, such as after a cancel or an
			// error, are dropped.
			if (Status == LOAD_STATUS.LOADING) {
				Status = LOAD_STATUS.LOADED;
				Asset = Bundle;
				if (LastOnLoad != null) {
					LastOnLoad.Invoke (Bundle, Code);
				}
				else{
					Debug.Log("OnLoadCB is null "+ Url);
				}
				Debug.Log("OnLoadCB END "+ Status + " " + Url);
			}
		}
		private void OnErrorCB(int Code, string Message){
			// ERROR is set whatever the current status is.
			Status = LOAD_STATUS.ERROR;
			if (LastOnError != null) {
				LastOnError.Invoke(Code, Message);
			}
		}
	}
}
