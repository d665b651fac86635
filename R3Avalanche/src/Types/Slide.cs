/*
 * Holds one slide: an image as raw bytes, a duration in seconds, an animation style and horizontal
 * and vertical alignment fractions. Property setters raise OnSlideChanged so listeners can react
 * to edits. Serialization goes through the Versioning wrappers with a fallback value per field.
 * Equality and hashing compare the settings plus a sampled hash of the image bytes rather than the
 * full bytes.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Windows;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class Slide : ISerializable
	{
		#region Fields
		#region Serialized
		private const int DEFAULT_SLIDE_WIDTH = 640;
		private const int DEFAULT_SLIDE_HEIGHT = 480;

		private byte[] imageFile;
		private double durationInSeconds;
		private SlideAnimationStyle animationStyle;
		private double horizontalAlignment;
		private double verticalAlignment;
		#endregion
		#endregion

		#region Constructors
		/// <summary>
		/// New slides default to ZoomInToCenter and centred alignment (0.5, 0.5); the float
		/// duration is widened to double.
		/// </summary>
		public Slide(byte[] imageFile, float durationInSeconds)
		{
			this.imageFile = imageFile;
			this.durationInSeconds = durationInSeconds;
			this.animationStyle = SlideAnimationStyle.ZoomInToCenter;
			this.horizontalAlignment = 0.5;
			this.verticalAlignment = 0.5;
		}

		/// <summary>
		/// Copies the fields but shares the image byte array with the reference and carries over no
		/// OnSlideChanged subscribers.
		/// </summary>
		public Slide(Slide reference)
		{
			imageFile = reference.imageFile;
			durationInSeconds = reference.durationInSeconds;
			animationStyle = reference.animationStyle;
			horizontalAlignment = reference.horizontalAlignment;
			verticalAlignment = reference.verticalAlignment;
		}
		#endregion

		public event EventHandler OnSlideChanged;

		#region Serialization
		/// <summary>
		/// Supplies fallbacks of a 1 second duration, SlideAnimationStyle.None and 0.5 alignments;
		/// None differs from the ZoomInToCenter default used by the public constructor.
		/// </summary>
		protected Slide(SerializationInfo original_info, StreamingContext context)
		{
			var info = Versioning.GetDeserializer(original_info, context, typeof(Slide));

			imageFile = (byte[])info.GetValue( "Slide_imageFile", typeof(byte[]) );
			durationInSeconds = info.GetDouble("Slide_durationInSeconds",1);
			animationStyle = (SlideAnimationStyle)info.GetValue("Slide_animationStyle", typeof(SlideAnimationStyle), SlideAnimationStyle.None);
			horizontalAlignment = info.GetDouble("Slide_horizontalAlignment",0.5);
			verticalAlignment = info.GetDouble("Slide_verticalAlignment",0.5);
		}

		/// <summary>
		/// Keys must match those read in the serialization constructor; OnSlideChanged subscribers
		/// are not written.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			var info = Versioning.GetSerializer(original_info, context, typeof(Slide));

			info.AddValue("Slide_imageFile", imageFile);
			info.AddValue("Slide_durationInSeconds", durationInSeconds);
			info.AddValue("Slide_animationStyle", animationStyle);
			info.AddValue("Slide_horizontalAlignment", horizontalAlignment);
			info.AddValue("Slide_verticalAlignment", verticalAlignment);
		}
		#endregion

		#region Public Properties
		public double Duration
		{
			get { return durationInSeconds; }
			set
			{
				// Duration and both alignments raise OnSlideChanged only when the stored value
				// really changes, whereas ImageFile and AnimationStyle raise it on every
				// assignment.
				if ( durationInSeconds != value )
				{
					durationInSeconds = value;
					fireSlideChangeEvent();
				}
			}
		}

		public byte[] ImageFile
		{
			get { return imageFile; }
			set
			{
				imageFile = value;
				fireSlideChangeEvent();
			}
		}

		public SlideAnimationStyle AnimationStyle
		{
			get { return animationStyle; }
			set
			{
				animationStyle = value;
				fireSlideChangeEvent();
			}
		}

		public double HorizontalAlignment
		{
			get { return horizontalAlignment; }
			set
			{
				// The value is passed through MathUtils.ClipToRange with bounds 0 and 1 before the
				// comparison, so whether the event fires depends on the clipped value.
				var clipped = MathUtils.ClipToRange(value, 0, 1);
				if (horizontalAlignment != clipped)
				{
					horizontalAlignment = clipped;
					fireSlideChangeEvent();
				}
			}
		}

		public double VerticalAlignment
		{
			get { return verticalAlignment; }
			set
			{
				var clipped = MathUtils.ClipToRange(value, 0, 1);
				if (verticalAlignment != clipped)
				{
					verticalAlignment = clipped;
					fireSlideChangeEvent();
				}
			}
		}

		public override string ToString()
		{
			return string.Format( "[Slide - Duration of {0}s]", durationInSeconds.ToString( "0.00" ) );
		}
		#endregion

		#region Event/Equality Helpers
		/// <summary>
		/// Raises the event with null EventArgs, so handlers must not dereference the args.
		/// </summary>
		private void fireSlideChangeEvent()
		{
			if( OnSlideChanged != null )
			{
				OnSlideChanged(this, null);
			}
		}

		/// <summary>
		/// Adds the length's hash, which for an int is the length itself, to every 20th byte
		/// starting at index 0; e.g. a 45-byte image gives 45 plus bytes 0, 20 and 40. A null image
		/// is treated as empty and gives 0.
		/// </summary>
		public int GenerateImageHash()
		{
			var data = imageFile ?? new byte[0];
			var hash = 0;
			hash += data.Length.GetHashCode();
			for (var i = 0;i<data.Length;i+=20)
				hash += data[i];
			
			return hash;
		}

		/// <summary>
		/// Shallow copy: the clone shares the image array and copies the current OnSlideChanged
		/// delegate, so existing subscribers also receive the clone's change events.
		/// </summary>
		public Slide Clone()
		{
			return (Slide)MemberwiseClone();
		}

		/// <summary>
		/// Compares images only through GenerateImageHash, so two images whose length and
		/// sampled-byte sum agree compare equal.
		/// </summary>
		public bool Equals(Slide obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			return
				obj.durationInSeconds == durationInSeconds &&
				Equals(obj.animationStyle, animationStyle) &&
				obj.horizontalAlignment == horizontalAlignment &&
				obj.verticalAlignment == verticalAlignment &&
				obj.GenerateImageHash() == GenerateImageHash();
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires the exact Slide type, so an instance of a derived class never equals a
			// Slide through this overload.
			if (obj.GetType() != typeof (Slide)) return false;
			return Equals((Slide) obj);
		}

		/// <summary>
		/// Mixes the same fields Equals uses, multiplying by 397 and XOR-ing at each step;
		/// unchecked lets the multiplications wrap on overflow.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int result = durationInSeconds.GetHashCode();
				result = (result * 397) ^ animationStyle.GetHashCode();
				result = (result * 397) ^ horizontalAlignment.GetHashCode();
				result = (result * 397) ^ verticalAlignment.GetHashCode();
				result = (result * 397) ^ GenerateImageHash();
				return result;
			}
		}
		#endregion
	}
}
