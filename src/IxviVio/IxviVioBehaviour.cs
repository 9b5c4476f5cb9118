/*
 * A MonoBehaviour base with translation, logging, event and random helpers that also owns a list
 * of GenericAnimation objects. Animate adds to the list and Update steps each entry once per frame
 * until it ends.
 */
using UnityEngine;
using System.Collections.Generic;

namespace IxviVio {
	public class IxviVioBehaviour : MonoBehaviour
	{		
		List<GenericAnimation> ListAnimations;
		
		public string _(string Phrase)
		{
			return Language.Instance.Translate(Phrase);
		}

		public void ERROR(System.Object Message)
		{
			Debug.LogError(Message);
		}

		public void Emit(System.EventHandler Ev)
		{
			Emit(Ev,null);
		}

		public void Emit(System.EventHandler Ev, System.EventArgs Argument)
		{
			if (Ev!=null)
				Ev(this,Argument);
		}
		

		public float RealTime(float T)
		{
			// Multiplies by timeScale, so 2 at timeScale 0.5 gives 1.
			return T*Time.timeScale;
		}

		public float RandomRange(float min, float max)
		{
			return UnityEngine.Random.Range(min,max);
		}
		
		
		public int RandomRange(int min, int max)
		{
			// Unity's int overload excludes max, so RandomRange(0,3) yields 0, 1 or 2.
			return UnityEngine.Random.Range(min,max);
		}
		
		public virtual void Update()
		{
			if (ListAnimations!=null && ListAnimations.Count>0)
			{
				int I;
				for (I=0;I<ListAnimations.Count;I++)
					if (ListAnimations[I].Ended || ListAnimations[I].NextTick()) ListAnimations.RemoveAt(I--);
			}
		}
		
		public GenericAnimation Animate(IXVIVIO_ANIMATION_TYPE Type, IXVIVIO_CURVE Curve, float Delay, float Duration, float Repeat, TickDelegate Tick, EndDelegate End)
		{
			if (ListAnimations==null)
				ListAnimations=new List<GenericAnimation>(2);
			GenericAnimation G=new GenericAnimation(Type, Curve, Delay, Duration, Repeat, Tick, End);
			ListAnimations.Add(G);
			return G;
		}
		
		public void StopAnimation(GenericAnimation G)
		{
			if (G!=null && !G.Ended) 
			{
				// Marking Ended makes the next Update remove the animation, and the Ended check
				// means End runs at most once here.
				G.Ended=true;
				if (G.End!=null) G.End();
			}
		}
	}
}
