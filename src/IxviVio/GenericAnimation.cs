/*
 * Steps one delayed, eased animation per call to NextTick. It first burns off Delay, then counts
 * CurrentDuration down and passes the eased progress to Tick. It restarts the countdown while
 * Repeat allows, and once time runs out it sets Ended, calls End and returns true.
 */
using UnityEngine;

namespace IxviVio { 
	public enum IXVIVIO_ANIMATION_TYPE
	{
		NORMAL,
		PINGPONG
	}

	/// <summary>
	/// Cast to Interpolate.EaseType, so it keeps that enum's order.
	/// </summary>
	public enum IXVIVIO_CURVE
	{
		LINEAR,
		EASE_IN_QUAD, EASE_OUT_QUAD, EASE_IN_OUT_QUAD,
		EASE_IN_CUBIC, EASE_OUT_CUBIC, EASE_IN_OUT_CUBIC,
		EASE_IN_QUART, EASE_OUT_QUART, EASE_IN_OUT_QUART,
		EASE_IN_QUINT, EASE_OUT_QUINT, EASE_IN_OUT_QUINT,
		EASE_IN_SINE, EASE_OUT_SINE, EASE_IN_OUT_SINE,
		EASE_IN_EXPO, EASE_OUT_EXPO, EASE_IN_OUT_EXPO,
		EASE_IN_CIRC, EASE_OUT_CIRC, EASE_IN_OUT_CIRC
	}

	public delegate void TickDelegate(float DeltaTime, float Value, int Loop);

	public delegate void EndDelegate();

	public class GenericAnimation
	{
		public IXVIVIO_ANIMATION_TYPE Type;
		public IXVIVIO_CURVE Curve;
		public float Duration;
		public float Delay;
		public float Repeat;
		public TickDelegate Tick;
		public EndDelegate End;
		
		public float CurrentDuration;
		public int CurrentLoop;
		public bool Ended;
		
		public GenericAnimation(IXVIVIO_ANIMATION_TYPE Type, IXVIVIO_CURVE Curve, float Delay, float Duration, float Repeat, TickDelegate Tick, EndDelegate End)
		{
			this.Type=Type;
			this.Curve=Curve;
			this.Duration=Duration;
			this.Delay=Delay;
			this.Repeat=Repeat;
			this.Tick=Tick;
			this.End=End;

			CurrentDuration=Duration;		
			CurrentLoop=0;
		}
		
		public bool NextTick()
		{
			// Unscaled frame time, so the pace stays real-time and the animation keeps running
			// while timeScale is 0.
			float DTime=Time.timeScale>0?Time.deltaTime/Time.timeScale:Time.unscaledDeltaTime;
			
			// First, consider the delay
			if (this.Delay>0)
			{
				Delay-=DTime;
				if (Delay>0) return false;
				
				// Frame time left over after the delay counts toward the animation: Delay 0.02
				// with a 0.05 frame leaves 0.03.
				DTime=-Delay;
			}
			
			this.CurrentDuration-=DTime;
			if (this.CurrentDuration<=0)
			{
				// Add a new duration
				if (float.IsInfinity(Repeat)) {
					this.CurrentDuration+=this.Duration;
					CurrentLoop++;
				}
				else if (Repeat>=2) {
					this.CurrentDuration+=this.Duration;
					Repeat--;
					CurrentLoop++;
				} else if (Repeat>1) {
					// A fractional Repeat adds that share of a play: with Duration 1 and Repeat
					// 1.5, 0.5 is added, so the last play starts halfway along the curve; a Repeat
					// of 1 or less plays once.
					this.CurrentDuration+=(Repeat-1)*this.Duration;
					Repeat=1;
					CurrentLoop++;
				}
			}
			// When its time is up the animation ends, calling End if one was given.
			if (this.CurrentDuration <= 0)
			{
				this.Ended=true;
				if (End!=null) End();
				return true;
			}
			
			// PINGPONG folds the eased value e as 1-|2e-1|, rising to 1 at e 0.5 and back to 0;
			// Tick, unlike End, is called without a null check.
			Tick(DTime, (Type==IXVIVIO_ANIMATION_TYPE.PINGPONG?1-Mathf.Abs(2*Interpolate.Ease((Interpolate.EaseType)Curve)(0,1,(this.Duration-this.CurrentDuration)/this.Duration,1)-1):Interpolate.Ease((Interpolate.EaseType)Curve)(0,1,(this.Duration-this.CurrentDuration)/this.Duration,1)), CurrentLoop);
			return false;
		}
	}
}
