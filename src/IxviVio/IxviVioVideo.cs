using UnityEngine;
using UnityEngine.UI;
using System;

namespace IxviVio {
	/// <summary>
	/// RawImage is required because the video frame is drawn through it.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	[RequireComponent(typeof(RawImage))]
	public class IxviVioVideo : IxviVioBehaviour {
		/// <summary>
		/// The state.
		/// </summary>
		public STATE State = STATE.NOT_READY;
		/// <summary>
		/// The scale mode.
		/// </summary>
		public SCALE_MODE ScaleMode = SCALE_MODE.SCALE_HEIGHT;
		/// <summary>
		/// The video url.
		/// </summary>
		public string Video;
		/// <summary>
		/// The play on start.
		/// </summary>
		public bool PlayOnStart = false;
		/// <summary>
		/// The loop.
		/// </summary>
		public bool Loop = false;
		/// <summary>
		/// The image.
		/// </summary>
		public Texture VideoImage = null;

		/// <summary>
		/// Raises the on load event.
		/// </summary>
		public event EventHandler OnLoad;

		/// <summary>
		/// Raises the on play event.
		/// </summary>
		public event EventHandler OnPlay;

		/// <summary>
		/// Raises the on pause event.
		/// </summary>
		public event EventHandler OnPause;

		/// <summary>
		/// Raises the on stop event.
		/// </summary>
		public event EventHandler OnStop;

		/// <summary>
		/// Raises the on end event.
		/// </summary>
		public event EventHandler OnEnd;

		/// <summary>
		/// Emitters the on load.
		/// </summary>
		protected void EmitOnLoad () {
			// Emit is called even when no handler is attached, so it has to accept a null event.
			Emit (OnLoad);
		}

		/// <summary>
		/// Emitters the on play.
		/// </summary>
		protected void EmitOnPlay () {
			Emit (OnPlay);
		}

		/// <summary>
		/// Emitters the on pause.
		/// </summary>
		protected void EmitOnPause () {
			Emit (OnPause);
		}

		/// <summary>
		/// Emitters the on stop.
		/// </summary>
		protected void EmitOnStop () {
			Emit (OnStop);
		}

		/// <summary>
		/// Emitters the on end video.
		/// </summary>
		protected void EmitOnEnd () {
			Emit (OnEnd);
		}

		/// <summary>
		/// Create a video
		/// </summary>
		public static void CreateVideo () {
			// Creates an object that, via the RequireComponent attributes, also gets a
			// RectTransform, CanvasRenderer and RawImage.
			GameObject gameObject = new GameObject("Video");
			gameObject.AddComponent<IxviVioVideo>();
		}

		/// <summary>
		/// The Enum ScaleMode.
		/// </summary>
		public enum SCALE_MODE {
			/// <summary>
			/// Scale none.
			/// </summary>
			NONE,
			/// <summary>
			/// Keeps the proportion and scale by width.
			/// </summary>
			SCALE_WIDTH,
			/// <summary>
			/// Keeps the proportion and scale by height.
			/// </summary>
			SCALE_HEIGHT,
			/// <summary>
			/// Scale by screen width.
			/// </summary>
			SCALE_SCREEN_WIDTH,
			/// <summary>
			/// Scale by screen height.
			/// </summary>
			SCALE_SCREEN_HEIGHT,
			/// <summary>
			/// Scale by screen size.
			/// </summary>
			SCALE_FULL_SCREEN,
			/// <summary>
			/// Scale by screen landscape right.
			/// </summary>
			SCALE_FULLSCREEN_LANDSCAPE_RIGHT,
			/// <summary>
			/// Scale by screen landscape left.
			/// </summary>
			SCALE_FULLSCREEN_LANDSCAPE_LEFT,
			/// <summary>
			/// Scale by screen landscape right and width.
			/// </summary>
			SCALE_FULLSCREEN_LANDSCAPE_RIGHT_WIDTH,
			/// <summary>
			/// Scale by screen landscape left and width.
			/// </summary>
			SCALE_FULLSCREEN_LANDSCAPE_LEFT_WIDTH
		}

		/// <summary>
		/// The Enum State.
		/// </summary>
		public enum STATE {
			/// <summary>
			/// NOT_READY is the default until a subclass moves the state on; PAUSED_APP sits apart
			/// from PAUSED.
			/// </summary>
			NOT_READY,
			READY,
			END,
			PLAYING,
			PAUSED,
			STOPPED,
			ERROR,
			PAUSED_APP
		}
	}
}
