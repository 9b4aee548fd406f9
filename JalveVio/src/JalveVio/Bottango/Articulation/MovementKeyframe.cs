using BotTangoSerial;
using Newtonsoft.Json;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
	/// <summary>
	/// represents a frame that an animation should move to
	/// </summary>
	public class MovementKeyframe : BotKeyframe
	{
		/// <summary>
		/// Handle modes for a keyframe's curve tangents. Values are explicit integers, so keep them
		/// stable when adding or reordering modes.
		/// </summary>
		public enum KeyframeHandleType
		{
			AutoSmooth = 0,
			FreeSmooth = 1,
			Broken = 2,
			LinearIn = 3,
			LinearOut = 4,
			LinearBoth = 5,
		}

		/// <summary>
		/// Normalized 0..1 position along the motor's range unless the keyframe is unbound.
		/// </summary>
		private float _movement;

		public bool unbound;
		public float Movement 
		{
			get { return _movement; }
			set 
			{
				// When unbound is true, every assignment is ignored, so the stored value never
				// changes through this setter.
				if (!unbound)
				{
					_movement = Mathf.Clamp(value, 0, 1.0f);
				}
				
			}
		}

		private KeyframeHandleType _handleType;
		public KeyframeHandleType HandleType
		{
			get { return _handleType; }
			set { _handleType = value; }
		}

		private Point _inTangent;
		public Point InTangent 
		{
			get { return _inTangent; }
			set 
			{
				if (!unbound)
				{
					// In tangent Y is clamped to ±2.25 while out tangent Y allows ±2.5; X is kept
					// as given.
					_inTangent = new Point(value.X, Mathf.Clamp(value.Y, -2.25f, 2.25f));
				}
			}
		}

		private Point _outTangent;
		public Point OutTangent 
		{
			get { return _outTangent; }
			set
			{
				if (!unbound)
				{
					_outTangent = new Point(value.X, Mathf.Clamp(value.Y, -2.5f, 2.5f));
				}
			}
		}

		// a simple storage var to remember how much the x of the tangents was meant to be, prior to clamping, to preserve their X as best we can
		// we won't persist it as it should never need long term saving, just while we're actively editing
		[JsonIgnore]
		public float desiredInXPercentForAutoBezier = 0.25f; //we always want to store it as a percent of the distance between the two keyframes to be as flexible as possible when re-applying it
		[JsonIgnore]
		public float desiredOutXPercentForAutoBezier = 0.25f;

		public MovementKeyframe() { }

		public MovementKeyframe(BotAnimationTrack animationTrack, int frame, float movement, bool unbound)
		{
			this.animationTrack = animationTrack;
			this.Frame = frame;
			
			// Clamped here because unbound is still false at this point, so the setter applies.
			// Unbound is set only after the value is stored.
			movement = Mathf.Clamp(movement, 0, 1.0f);
			this.Movement = movement;
			this.unbound = unbound;
		}

        public void ModifyMovement(float offset)
        {
			// The setter already clamps, so an offset of 0.4 on a movement of 0.8 stores 1.0, not
			// 1.2.
			Movement += offset;
			Movement = Mathf.Clamp(Movement, 0, 1.0f);
		}

        public override void ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
        {
            base.ReplaceDataFromNewKeyframe(botKeyframe);
			// Casts without a type check, so passing a keyframe that is not a MovementKeyframe
			// throws InvalidCastException.
			Movement = ((MovementKeyframe)botKeyframe).Movement;

			InTangent = ((MovementKeyframe)botKeyframe).InTangent;
			OutTangent = ((MovementKeyframe)botKeyframe).OutTangent;
			HandleType = ((MovementKeyframe)botKeyframe).HandleType;
		}

		public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
		{
			MovementKeyframe clone = new MovementKeyframe(parentTrack, Frame, Movement, unbound)
			{
				InTangent = this.InTangent,
				OutTangent = this.OutTangent,
				HandleType = this.HandleType,
			};
			return clone;
		}

		/// <summary>
		/// Rescales the tangent X lengths to the cached percent of the current gap to each
		/// neighbour, keeping the in tangent's slope. Only AutoSmooth keyframes change unless force
		/// is set.
		/// </summary>
		public void ReballanceAutoBezier(bool force = false)
        {
			if (!force && HandleType != KeyframeHandleType.AutoSmooth)
				return;

			MovementKeyframe lastKeyframe = animationTrack.GetKeyframeBeforeKeyframe(this) as MovementKeyframe;
			if (lastKeyframe != null)
            {				
				Point newInTangent = ReballanceTangent(desiredInXPercentForAutoBezier, false, lastKeyframe.Frame);
				if (newInTangent != null)
					InTangent = newInTangent;
			}

			MovementKeyframe nextKeyframe = animationTrack.GetKeyframeAfterKeyframe(this) as MovementKeyframe;
			if (nextKeyframe != null)
			{
				Point newOutTangent = ReballanceTangent(desiredOutXPercentForAutoBezier, true, nextKeyframe.Frame);
				if (newOutTangent != null)
					OutTangent = newOutTangent;
			}
		}

		public void CacheDesiredXForAutoBezier()
        {
			BotKeyframe lastKeyframe = animationTrack.GetKeyframeBeforeKeyframe(this);
			BotKeyframe nextKeyframe = animationTrack.GetKeyframeAfterKeyframe(this);

			if (lastKeyframe != null)
			{
				// The gap is in seconds (frames / FPS), so the cached value is tangent X per
				// second of gap. For example, 30 frames at 30 FPS with X = 0.25 gives 0.25.
				float stepCount = ((float)Frame - lastKeyframe.Frame) / animationTrack.parentClip.FPS;
				desiredInXPercentForAutoBezier = Mathf.Abs(InTangent.X) / stepCount;
			}

			if (nextKeyframe != null)
			{
				float stepCount = ((float)nextKeyframe.Frame - Frame) / animationTrack.parentClip.FPS;
				desiredOutXPercentForAutoBezier = OutTangent.X / stepCount;
			}	
		}

		/// <summary>
		/// Both in and out results reuse the in tangent's slope. Returns null when that slope is
		/// undefined (X ≈ 0), and the caller then keeps the old tangent.
		/// </summary>
		protected Point ReballanceTangent(float desiredXLengthPercent, bool xPostitive, int newOtherFrame)
        {
			float frameDistance = Mathf.Abs(newOtherFrame - Frame);
			// For example, 60 frames at 30 FPS with a percent of 0.25 gives an X length of 0.5.
			float desiredXTangent = (frameDistance / animationTrack.parentClip.FPS) * desiredXLengthPercent;
			if(!xPostitive)
				desiredXTangent *= -1.0f; //handles have the possibility of a positive y tangent, negative x tangent

			float slopeOfInTangent;
			if (GetSlopeOfPoint(InTangent, out slopeOfInTangent))
			{
				float desiredYTangent = slopeOfInTangent * desiredXTangent;

				return new Point(desiredXTangent, desiredYTangent);
			}
			else
            {
				//special case, can't keep the slope if there isn't a horizontal length
				return null;
            }
		}

		public void UpdateTangents(bool prioritizeIn = true)
		{
			// we're gonna assume that, first of all, we won't update the tangents after they've been manually chanegd to something
			// by the user. That's outside the scope of this function
			// second thing to keep in mind, most of the time, in_tangent is going to be the primary modified variable and out_tangent
			// will be electively updated based on the handle type
			CacheDesiredXForAutoBezier();

			if (HandleType == MovementKeyframe.KeyframeHandleType.AutoSmooth || HandleType == MovementKeyframe.KeyframeHandleType.FreeSmooth)
			{
				Point primaryTangent = (prioritizeIn ? InTangent : OutTangent);
				Point otherTangent = (prioritizeIn ? OutTangent : InTangent);

				float lengthOfOtherTangent = GetLengthOfPoint(otherTangent);

				float slopeOfPrimaryTangent;

				// A vertical primary tangent has no slope, so the other tangent is made vertical
				// in the opposite Y direction with its own length kept.
				if (!GetSlopeOfPoint(primaryTangent, out slopeOfPrimaryTangent))
				{
					float yOrientation = Mathf.Sign(primaryTangent.Y);
					float yValue = lengthOfOtherTangent * yOrientation;

					otherTangent = new Point(0, yValue * -1);
				}
				else
				{

					// Mirrors the primary slope while keeping the other tangent's length. The in
					// tangent points to negative X, the out tangent to positive X.
					otherTangent = GetPointFromSlopeAndLength(slopeOfPrimaryTangent, lengthOfOtherTangent, !prioritizeIn);
				}
				if (prioritizeIn)
				{
					OutTangent = otherTangent;
				}
				else
				{
					InTangent = otherTangent;
				}
			}
			else if (HandleType == KeyframeHandleType.LinearIn)
			{
				InTangent = new Point(0, 0);
			}
			else if (HandleType == KeyframeHandleType.LinearOut)
			{
				OutTangent = new Point(0, 0);
			}
			else if (HandleType == KeyframeHandleType.LinearBoth)
			{
				InTangent = new Point(0, 0);
				OutTangent = new Point(0, 0);
			}
		}

		protected float GetLengthOfPoint(Point point)
		{
			return Mathf.Sqrt(point.X * point.X + point.Y * point.Y);
		}

		protected bool GetSlopeOfPoint(Point point, out float slope)
		{
			if (!Mathf.Approximately(point.X, 0f))
			{
				slope = point.Y / point.X;
				return true;
			}
			else
			{
				slope = 0;
				return false;
			}
		}

		protected Point GetPointFromSlopeAndLength(float slope, float length, bool negativeX)
		{
			// Solves x² + (slope·x)² = length². For example, slope 1 with length √2 gives x = 1
			// and y = 1.
			float xValue = length / Mathf.Sqrt(1 + slope * slope);
			if (negativeX)
				xValue *= -1;
			float yValue = slope * xValue;
			return new Point(xValue, yValue);
		}
	}
}
