/*
 * Loads a remote image into this component through a pausable state machine backed by an on-disk
 * cache. A load starts in Loading or LoadingForceCache, and both first read the cached ETag file.
 * Loading turns that file into conditional request headers and always goes to the network.
 * LoadingForceCache shows the cached image without any request whenever an ETag file exists. The
 * _Loading coroutines fetch the URL, serve the cached copy on a non-200 answer, fall back to
 * StreamingAssets preload images on a transport error, and write the cache on success. Every path
 * shares Status and SubStatus: Pause only flips Status, each callback checks it before going on,
 * and Resume restarts from the recorded SubStatus.
 */
using System.Collections;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Security.Cryptography;

namespace IxviVio{
    /// <summary>
    /// Shows a remote image. Files in the temporary cache are keyed by MD5 of the URL, e.g.
    /// "ixvivio.&lt;md5&gt;.etag" and "ixvivio.&lt;md5&gt;.image"; the readers and both writers must
    /// build the same prefix. Offline fallback reads
    /// StreamingAssets/PreloadCache/&lt;md5&gt;.image.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    [RequireComponent(typeof(RawImage))]

    public class IxviVioRemoteTexture:IxviVioRemoteTextureBase{
        /// <summary>
        /// The in-flight network request. It stays alive across yields and across Resume, so a
        /// response that arrived while paused can still be processed later; it is disposed and
        /// nulled once the load ends.
        /// </summary>
        WWW Res = null;
        /// <summary>
        /// The WWW that read the cached image file. It is owned from LoadCache's success callback
        /// until EndLoadFromCache takes its texture and disposes it.
        /// </summary>
        WWW ResCache = null;

        /// <summary>
        /// Receives the whole text of the .etag file. Its first line is a Last-Modified value or a
        /// write time, and an optional second line holds the ETag.
        /// </summary>
        delegate void EtagDelegate(string Etag);
        delegate void EtagErrorDelegate();
        delegate void LoadCacheDelegate(WWW Res);
        delegate void LoadCacheErrorDelegate();
        delegate void WriteCacheDelegate();

        /// <summary>
        /// Acts only on a load in progress. Status is set to CANCELLED before the request is
        /// disposed, so the waiting coroutine takes its CANCELLED branch. That branch checks Res
        /// for null because Stop may already have released it.
        /// </summary>
        public override void Stop(){
            if (Status == LOAD_STATUS.LOADING) {
                Status = LOAD_STATUS.CANCELLED;
                if (SubStatus == LOAD_SUB_STATUS.WAITING_RESPONSE) {
                    Res.Dispose();
                    Res = null;
                }
            }
        }

        /// <summary>
        /// Only marks the load as paused. Running coroutines and callbacks check Status at their
        /// next step and leave SubStatus at the point to continue from.
        /// </summary>
        public override void Pause(){
            if (Status == LOAD_STATUS.LOADING) {
                Status = LOAD_STATUS.PAUSED;
            }
        }
        
        /// <summary>
        /// Continues from the step recorded in SubStatus. REQUEST and END_LOAD both start _Loading:
        /// with REQUEST it sends the request, and with END_LOAD it skips the request block and
        /// processes the response already held in Res.
        /// </summary>
        public override void Resume(){
            if (Status == LOAD_STATUS.PAUSED) {
                Status = LOAD_STATUS.LOADING;
                switch (SubStatus) {
                    // The ETag read or the response is still pending. Its callback or coroutine sees
                    // LOADING again and carries on, so nothing is started here.
                    case LOAD_SUB_STATUS.FIND_CACHE:
                    case LOAD_SUB_STATUS.WAITING_RESPONSE:
                        break;
                    case LOAD_SUB_STATUS.REQUEST:
                        StartCoroutine(_Loading());
                        break;
                    case LOAD_SUB_STATUS.ENDLOAD_CACHE_ERROR:
                        EndLoadErrorFromCache();
                        break;
                    case LOAD_SUB_STATUS.ENDLOAD_CACHE:
                        EndLoadFromCache();
                        break;
                    case LOAD_SUB_STATUS.END_LOAD:
                        StartCoroutine(_Loading());
                        break;
                }
            }
        }

        /// <summary>
        /// Prefers the cache over the network. Any readable .etag file counts as a hit, and the
        /// stored image is then shown without a request; the ETag content itself is not used. Does
        /// nothing when Url is empty or a load is already LOADING.
        /// </summary>
        protected override void LoadingForceCache(LoadDelegate OnLoad, ErrorDelegate OnError){
            if (!String.IsNullOrEmpty(Url) && Status != LOAD_STATUS.LOADING) {
                LastOnLoad = OnLoad;
                LastOnError = OnError;
                Status = LOAD_STATUS.LOADING;
                SubStatus = LOAD_SUB_STATUS.FIND_CACHE;

                if (UseCache) {
                    StartCoroutine (ReadETag (Url, delegate(string Etag) {
                        HasCache = true;
                        SubStatus = LOAD_SUB_STATUS.REQUEST;
                        if (Status != LOAD_STATUS.PAUSED) {
                            // Cache hit: the image file is read now. If Pause arrived in the
                            // meantime, SubStatus ENDLOAD_CACHE lets Resume finish the display.
                            StartCoroutine(LoadCache(Url,(WWW ResCache) => {
                                this.ResCache = ResCache;
                                SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE;
                                if (Status != LOAD_STATUS.PAUSED) {
                                    EndLoadFromCache ();
                                }
                            },() => {
                                // Cache not found
                                // Reload image
                                Status = LOAD_STATUS.EMPTY;
                                // Status must leave LOADING first; otherwise the guard at the
                                // start of Loading and LoadingForceCache would reject this retry.
                                Load(OnLoad,OnError);
                            }));
                        }
                    }, delegate() {                    
                        // No .etag file, so the image is fetched over the network. HasCache false
                        // stops a non-200 answer from trying the cache.
                        HasCache = false;
                        SubStatus = LOAD_SUB_STATUS.REQUEST;
                        if (Status != LOAD_STATUS.PAUSED) {
                            StartCoroutine (_LoadingForceCache ());
                        }
                    }));
                } else {
                    SubStatus = LOAD_SUB_STATUS.REQUEST;
                    StartCoroutine (_LoadingForceCache ());
                }
            }
        }

        /// <summary>
        /// Always sends a request. A cached .etag file only makes the request conditional, so the
        /// server can answer 304 and the stored image is used instead. Does nothing when Url is
        /// empty or a load is already LOADING.
        /// </summary>
        protected override void Loading(LoadDelegate OnLoad, ErrorDelegate OnError){
            if (!String.IsNullOrEmpty(Url) && Status != LOAD_STATUS.LOADING) {
                LastOnLoad = OnLoad;
                LastOnError = OnError;
                Status = LOAD_STATUS.LOADING;
                SubStatus = LOAD_SUB_STATUS.FIND_CACHE;

                if (UseCache) {
                    StartCoroutine (ReadETag (Url, delegate(string Etag) {
                        // The file holds the Last-Modified value, then optionally a newline and
                        // the ETag, in the layout WriteCache writes. For example, a one-line file
                        // sets only If-Modified-Since.
                        string[] Tags = Etag.Split('\n');
                        RequestHeaders ["If-Modified-Since"] = Tags [0];
                        if (Tags.Length >= 2) {
                            RequestHeaders ["If-None-Match"] = Tags [1];
                        }   
                        HasCache = true;
                        SubStatus = LOAD_SUB_STATUS.REQUEST;
                        if (Status != LOAD_STATUS.PAUSED) {
                            StartCoroutine (_Loading ());
                        }
                    }, delegate() {                    
                        HasCache = false;
                        SubStatus = LOAD_SUB_STATUS.REQUEST;
                        if (Status != LOAD_STATUS.PAUSED) {
                            StartCoroutine (_Loading ());
                        }
                    }));
                } else {
                    SubStatus = LOAD_SUB_STATUS.REQUEST;
                    StartCoroutine (_Loading ());
                }
            }
        }

        /// <summary>
        /// Handles the request and its outcome exactly as _Loading does. The one difference is that
        /// a successful download is cached through WriteForceCache, whatever caching headers the
        /// response carries.
        /// </summary>
        IEnumerator _LoadingForceCache() {
            if (SubStatus == LOAD_SUB_STATUS.REQUEST && Status != LOAD_STATUS.CANCELLED) {
                Res = new WWW(Url, null, RequestHeaders);
                Res.threadPriority = ThreadPriority.Low; 
                SubStatus = LOAD_SUB_STATUS.WAITING_RESPONSE;
                // Waits until the download completes or fails. Pause or Stop may change Status
                // during the wait, which is why Status is checked again below.
                yield return Res;
            }

            if (Status != LOAD_STATUS.PAUSED) {
                if (Status == LOAD_STATUS.CANCELLED) {                 
                    if (Res!=null) {
                        Res.Dispose();
                        Res = null;
                    }                
                } else {
                    try {
                        // Same status-line parsing as in _Loading; a line without digits throws
                        // and ends in the catch block.
                        if (Res.responseHeaders.ContainsKey ("STATUS")) {
                            Code = int.Parse (Regex.Match (Res.responseHeaders ["STATUS"].Substring (Res.responseHeaders ["STATUS"].IndexOf (" ") + 1), @"\d+").Value, NumberFormatInfo.InvariantInfo);
                        } else {
                            Code = -1;
                        }

                        // Any code other than 200, including 304 and -1, serves the stored copy
                        // instead of the response body whenever an ETag file was found.
                        if (Code != 200 && HasCache) {
                            StartCoroutine(LoadCache(Res.url,(WWW ResCache) => {
                                this.ResCache = ResCache;
                                SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE;
                                if (Status != LOAD_STATUS.PAUSED) {
                                    EndLoadFromCache ();
                                }
                            },() => {
                                SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE_ERROR;
                                if (Status != LOAD_STATUS.PAUSED) {
                                    EndLoadErrorFromCache ();
                                }
                            }));
                        } else if (Res.error == null && Status == LOAD_STATUS.LOADING && !IsQuestionImage(Res.textureNonReadable)) {
                            Texture2D Image=Res.textureNonReadable;
                            base.Image = Image;

                            if (AutoFit) {
                                DoAutoFit();
                            }

                            if (LastOnLoad != null) {
                                LastOnLoad(Image,Code);
                            }

                            if (UseCache) {
                                // Writes Res.bytes, so Res may only be disposed after this call.
                                WriteForceCache(Res);
                                Res.Dispose();
                                Res = null;
                            } else {
                                Res.Dispose();
                                Res = null;
                            }

                            // LastOnLoad ran above, so the caller's callback still sees Status
                            // LOADING.
                            Status = LOAD_STATUS.LOADED;
                        } else if (Res.error != null) {
                            // As after a failed cache read, Resume runs the preload fallback again.
                            SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE_ERROR;
                            // Transport failure: the preload image in StreamingAssets is tried
                            // next, and Res is disposed there.
                            EndLoadErrorFromCache();
                        } else {
                            Res.Dispose();
                            Res = null;
                            // Transfer succeeded, but the bytes gave the placeholder texture.
                            OnErrorCB(Code,"Image not decoded");
                        }
                    } catch (Exception e) {
                        if (Res!=null) {
                            Res.Dispose();
                            Res = null;
                        }
                        // Code keeps its earlier value when the status line itself failed to
                        // parse.
                        OnErrorCB(Code,e.Message);
                    }
                }     
            } else {
                // The response arrived while paused; Resume handles it.
                SubStatus = LOAD_SUB_STATUS.END_LOAD;
            }
        }

        IEnumerator _Loading() {
            // The request is sent only when SubStatus is REQUEST. Re-entry from Resume with
            // END_LOAD therefore goes straight to handling the Res it already holds.
            if (SubStatus == LOAD_SUB_STATUS.REQUEST && Status != LOAD_STATUS.CANCELLED) {
                Res = new WWW(Url, null, RequestHeaders);
                Res.threadPriority = ThreadPriority.Low; 
                SubStatus = LOAD_SUB_STATUS.WAITING_RESPONSE;
                yield return Res;
            }

            if (Status != LOAD_STATUS.PAUSED) {
                if (Status == LOAD_STATUS.CANCELLED) {                 
                    if (Res!=null) {
                        Res.Dispose();
                        Res = null;
                    }                
                } else {
                    try {
                        // WWW exposes the status line under STATUS. For example, "HTTP/1.1 304 Not
                        // Modified" becomes "304 Not Modified" after the first space, and \d+
                        // takes 304. Without the header, Code is -1.
                        if (Res.responseHeaders.ContainsKey ("STATUS")) {
                            Code = int.Parse (Regex.Match (Res.responseHeaders ["STATUS"].Substring (Res.responseHeaders ["STATUS"].IndexOf (" ") + 1), @"\d+").Value, NumberFormatInfo.InvariantInfo);
                        } else {
                            Code = -1;
                        }

                        // A 304 answer to the conditional request lands here and shows the stored
                        // image, as does any other non-200 code when a cache exists.
                        if (Code != 200 && HasCache) {
                            StartCoroutine(LoadCache(Res.url,(WWW ResCache) => {
                                this.ResCache = ResCache;
                                SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE;
                                if (Status != LOAD_STATUS.PAUSED) {
                                    EndLoadFromCache ();
                                }
                            },() => {
                                SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE_ERROR;
                                if (Status != LOAD_STATUS.PAUSED) {
                                    EndLoadErrorFromCache ();
                                }
                            }));
                        } else if (Res.error == null && Status == LOAD_STATUS.LOADING && !IsQuestionImage(Res.textureNonReadable)) {
                            Texture2D Image=Res.textureNonReadable;
                            base.Image = Image;

                            if (AutoFit) {
                                DoAutoFit();
                            }
                         
                            if (LastOnLoad != null) {
                                LastOnLoad(Image,Code);
                            }                      

                            if (UseCache) {
                                // Stores the response only if it carries caching headers, and only
                                // before Res is disposed, because Res.bytes is read.
                                WriteCache(Res);
                                Res.Dispose();
                                Res = null;
                            } else {
                                Res.Dispose();
                                Res = null;
                            }

                            Status = LOAD_STATUS.LOADED;
                        } else if (Res.error != null) {
                            // As after a failed cache read, Resume runs the preload fallback again.
                            SubStatus = LOAD_SUB_STATUS.ENDLOAD_CACHE_ERROR;
                            // Network error with no usable response: the StreamingAssets preload
                            // image is tried.
                            EndLoadErrorFromCache();
                        } else {
                            Res.Dispose();
                            Res = null;
                            OnErrorCB(Code,"Image not decoded");
                        }

                    } catch (Exception e) {
                        if (Res!=null) {
                            Res.Dispose();
                            Res = null;
                        }
                        // Any exception from parsing, the callback or the file writes ends the
                        // load as an error.
                        OnErrorCB(Code,e.Message);
                    }
                }     
            } else {
                // The response arrived while paused; Resume handles it.
                SubStatus = LOAD_SUB_STATUS.END_LOAD;
            }
        }

        /// <summary>
        /// Recognises the 8x8 placeholder texture with default sampling that comes back when the
        /// bytes did not decode. A download that yields it is not shown or cached but reported as an
        /// error.
        /// </summary>
        bool IsQuestionImage(Texture tex) {
            return tex && tex.name == string.Empty && tex.height == 8 && tex.width == 8 && tex.filterMode == FilterMode.Bilinear && tex.anisoLevel == 1 && tex.wrapMode == TextureWrapMode.Repeat && tex.mipMapBias == 0;
        }

        /// <summary>
        /// Shows the texture read by LoadCache and reports the current Code, such as the 304 that
        /// sent the load to the cache. Both WWW objects are released even after a cancel, because
        /// this is the last step of the cache path.
        /// </summary>
        void EndLoadFromCache() {
            if (Status != LOAD_STATUS.CANCELLED) {
                Texture2D Image = ResCache.textureNonReadable;
                base.Image = Image;
                if (AutoFit) {
                    DoAutoFit();
                }
                if (LastOnLoad != null) {
                    LastOnLoad(Image,Code);
                }  
                Status = LOAD_STATUS.LOADED;
            }

            if (Res!=null) {
                Res.Dispose();
                Res = null;
            }
            if (ResCache!=null) {
                ResCache.Dispose();
                ResCache = null;
            }
        }

        /// <summary>
        /// Falls back to the image bundled under StreamingAssets. The result arrives later through
        /// OnLoadCB with code 304 or OnErrorCB with code 404. Only Res is released here, since the
        /// network response is no longer needed.
        /// </summary>
        void EndLoadErrorFromCache() {
            if (Status != LOAD_STATUS.CANCELLED) {
                LoadFromPreloadCacheAsync(Url,delegate(Texture2D Image,int Code) {
                    OnLoadCB(Image,Code);
                },delegate(int Code,string Message) {
                    OnErrorCB(this.Code,"");
                });
            }
            if (Res!=null) {
                Res.Dispose ();
                Res = null;
            }
        }

        IEnumerator LoadCache(string Url,LoadCacheDelegate OnLoad,LoadCacheErrorDelegate OnError) {
            string LocalFile = "file://" + Application.temporaryCachePath + "/ixvivio." + MD5 (Url) + ".image";
            WWW www = new WWW (LocalFile);
            www.threadPriority = ThreadPriority.Low;
            yield return www;

            if (String.IsNullOrEmpty (www.error)) {
                OnLoad(www);
            } else {
                OnError();
            }
                
        }

        /// <summary>
        /// Any error reading the .etag file, usually its absence, counts as no cache. The WWW can
        /// be disposed after the callbacks because they receive the text as a string.
        /// </summary>
        IEnumerator ReadETag(string Url,EtagDelegate OnLoad,EtagErrorDelegate OnError) {
            string LocalFile = "file://" + Application.temporaryCachePath + "/ixvivio." + MD5 (Url) + ".etag";
            WWW www = new WWW (LocalFile);
            www.threadPriority = ThreadPriority.Low;
            yield return www;

            if (String.IsNullOrEmpty (www.error)) {
                OnLoad(www.text);
            } else {
                OnError();
            }
            www.Dispose ();

        }

        /// <summary>
        /// Caches only responses that carry both Cache-Control and Last-Modified; other images are
        /// shown but not stored. The .etag text is Last-Modified plus an optional newline and ETag,
        /// the layout that Loading splits.
        /// </summary>
        void WriteCache(WWW Res) {
            if (Res.responseHeaders.ContainsKey ("CACHE-CONTROL") && Res.responseHeaders.ContainsKey ("LAST-MODIFIED")) {
                string FilePath = Application.temporaryCachePath + "/ixvivio." + MD5(Res.url);
                string Etag = Res.responseHeaders ["LAST-MODIFIED"];
                if (Res.responseHeaders.ContainsKey ("ETAG")) {
                    Etag += "\n" + Res.responseHeaders ["ETAG"];
                }

                File.WriteAllText (FilePath + ".etag", Etag);
                File.WriteAllBytes (FilePath + ".image", Res.bytes);
            }
        }

        /// <summary>
        /// Stores every successful forced download. Its first line is the local time of writing
        /// rather than a server date. LoadingForceCache only checks that this file can be read.
        /// </summary>
        void WriteForceCache(WWW Res) {
            string FilePath = Application.temporaryCachePath + "/ixvivio." + MD5(Res.url);
            string Etag = System.DateTime.Now.ToString();
            if (Res.responseHeaders.ContainsKey ("ETAG")) {
                Etag += "\n" + Res.responseHeaders ["ETAG"];
            }

            File.WriteAllText (FilePath + ".etag", Etag);
            File.WriteAllBytes (FilePath + ".image", Res.bytes);
        }

        /// <summary>
        /// Without UseCache, no preload lookup is made and the load fails at once with 404.
        /// Otherwise the coroutine reports its result through OnLoadCB and OnErrorCB.
        /// </summary>
        void LoadFromPreloadCacheAsync(string Url,LoadDelegate OnLoad,ErrorDelegate OnError) {
            if (UseCache) {
                StartCoroutine(LoadFromPreloadCache(Url));
            } else {
                OnErrorCB(404,"Image not found");
            }
        }


        /// <summary>
        /// The preload file is named by the MD5 of the URL alone, without the ixvivio. prefix. A
        /// found file is reported as code 304 and a missing one as 404; a Stop during the read
        /// suppresses both.
        /// </summary>
        IEnumerator LoadFromPreloadCache(string Url) {
            string Path = "file://" + Application.streamingAssetsPath + "/PreloadCache/" + MD5 (Url) + ".image";
            Debug.Log("Load from preload cache: "+Path);
            WWW www = new WWW (Path);
            www.threadPriority = ThreadPriority.Low;
            yield return www;
            Debug.Log("Preload ended "+www.isDone+" progress "+www.progress+" Status "+Status+" "+this.Url);

            if (Status != LOAD_STATUS.CANCELLED) {
                if (String.IsNullOrEmpty (www.error)) {
                    Debug.Log("Has preload for "+this.Url);
                    OnLoadCB (www.textureNonReadable, 304);
                } else {
                    Debug.Log("No preload for "+this.Url);
                    OnErrorCB (404, "Image not found");
                }
            }
        }


        /// <summary>
        /// Applies a late result only while the load is still LOADING. A texture that arrives after
        /// a cancel, pause or error is dropped. Status becomes LOADED before the caller's callback
        /// runs.
        /// </summary>
        void OnLoadCB(Texture2D Tex,int Code) {
            Debug.Log("OnLoadCB "+Status+" "+this.Url);
            if (Status == LOAD_STATUS.LOADING) {
                Status = LOAD_STATUS.LOADED;
                Image = Tex;
                     
                if (AutoFit) {
                    DoAutoFit();
                }

                if (LastOnLoad!=null) {
                    LastOnLoad(Tex,Code);
                } else {
                    Debug.Log("OnLoadCB is null "+this.Url);        
                }
                Debug.Log("OnLoadCB END "+Status+" "+this.Url);
            }
        }

        /// <summary>
        /// Marks the load as failed whatever the current Status is, then passes the code and
        /// message to the caller's error callback if one was given.
        /// </summary>
        void OnErrorCB(int Code,string Message) {
            Status = LOAD_STATUS.ERROR;
            if (LastOnError!=null) {
                LastOnError(Code,Message);
            }
        }

    }
}
