/*
 * Keeps an RGB colour packed into one integer, two ArrayList-based string tables, and an image
 * format whose pixel-free size is tracked three ways at once: twips, percent scale and
 * millimetres. Each setter of scale or millimetre size works out a ratio to the current value and
 * multiplies the other two measures by it. When Proportional is set, the same ratio is also
 * applied to the other axis. Border width is clamped and stored as twips.
 */
using System;
using System.Collections;

namespace EkRtfBase {
	public class EkColor {
		internal byte fr=0, fg=0, fb=0;

		[System.ComponentModel.Browsable(false)] public byte r {get=>fr;set=>SetFr(value);}
		[System.ComponentModel.Browsable(false)] public byte g {get=>fg;set=>SetFg(value);}
		[System.ComponentModel.Browsable(false)] public byte b {get=>fb;set=>SetFb(value);}
		[System.ComponentModel.Browsable(false)] public EkRtfCons.EkColorType color {get=>GetColor();set=>SetColor(value);}

		/// <summary>
		/// Red sits in the low byte, green in the middle byte and blue in the third byte; for
		/// example r=0x12, g=0x34, b=0x56 gives 0x563412.
		/// </summary>
		protected internal EkRtfCons.EkColorType GetColor() => (EkRtfCons.EkColorType)((fb<<16)|(fg<<8)|fr);
		/// <summary>
		/// Reverses GetColor by masking each byte back out; any bits above the third byte are
		/// dropped.
		/// </summary>
		protected internal void SetColor(EkRtfCons.EkColorType Value) {
			fb = (byte) (((int)Value & 0x00ff0000)>>16);
			fg = (byte) (((int)Value & 0x0000ff00)>>8);
			fr = (byte) ((int)Value & 0x000000ff);
		}
		protected internal void SetFr(byte Value) {if (Value==fr) return; fr=Value;}
		protected internal void SetFg(byte Value) {if (Value==fg) return; fg=Value;}
		protected internal void SetFb(byte Value) {if (Value==fb) return; fb=Value;}
	} //EkColor

	public class EkFontStringList : ArrayList {
        public EkFontStringList() : base() {}
        public EkFontStringList(int capacity) : base(capacity) {}
        public EkFontStringList(System.Collections.ICollection c) : base(c) {}
    } //EkFontStringList

	public class EkColorStringList : ArrayList {
        public EkColorStringList() : base() {}
        public EkColorStringList(int capacity) : base(capacity) {}
        public EkColorStringList(System.Collections.ICollection c) : base(c) {}

        /// <summary>
        /// Returns the index of s, adding it if absent; an empty table first gets a ';' entry at
        /// index 0, so the first real colour lands at index 1 and repeats return that same index.
        /// </summary>
        public int UseColor(string s) {
            int i = IndexOf(s);
            if (i == -1) {
                if (Count == 0) Add(';');
                i = Add(s);

            }
            return i;
        }
    }//EkColorStringList

	// Image format
	public class EkImageFormat {
		internal double FSizeXmm;
		internal double FSizeYmm;
		internal ushort FSizeX;
		internal ushort FSizeY;
		internal ushort FScaleX;
		internal ushort FScaleY;
		internal EkImageBorder FBorder;
		internal byte FBorderTwips;
		internal bool FProportional;

		[System.ComponentModel.Browsable(false)] public ushort SizeX {get=>FSizeX;}
		[System.ComponentModel.Browsable(false)] public ushort SizeY {get=>FSizeY;}
		[System.ComponentModel.Browsable(false)] public ushort ScaleX {get=>FScaleX;set=>SetScaleX(value);}
		[System.ComponentModel.Browsable(false)] public ushort ScaleY {get=>FScaleY;set=>SetScaleY(value);}
		[System.ComponentModel.Browsable(false)] public double SizeXmm {get=>FSizeXmm;set=>SetSizeXmm(value);}
		[System.ComponentModel.Browsable(false)] public double SizeYmm {get=>FSizeYmm; set=>SetSizeYmm(value);}
		[System.ComponentModel.Browsable(false)] public EkImageBorder Border {get=>FBorder;}
		[System.ComponentModel.Browsable(false)] public byte BorderTwips {get=>FBorderTwips;}
		[System.ComponentModel.Browsable(false)] public bool Proportional {get=>FProportional;set=>FProportional=value;}

		/// <summary>
		/// SizeYmm goes through SetSizeYmm while FSizeYmm is still 0, so the ratio is 1 and only
		/// FSizeYmm changes; a Ymm of 0 or less leaves it at 0.
		/// </summary>
		public EkImageFormat(ushort x, ushort y, double Xmm, double Ymm) {
			FSizeX = x; // twips = 1440/inch = 1440*0.03937 per mm = 56.7 per mm = 57/mm
			FSizeY = y;
			FScaleX = 100;
			FScaleY = 100;
			FProportional = true;
			FSizeXmm = Xmm;
			SizeYmm = Ymm;

			FBorder.BrType = EkImageBorderType.brNone;
			FBorder.Width = 0;
			FBorder.ColorIndex = 0;
		}

		/// <summary>
		/// The ratio is taken against the current scale, not 100: from scale 100 to 50, f=0.5, so
		/// 2000 twips becomes 1000 and the millimetres halve.
		/// </summary>
		protected internal void SetScaleX(ushort Value) {
			// sets image horizontal scale based on original image
            if (Value < 1) Value = 1;
            double f = (double) Value / FScaleX;
		  	FScaleX = Value;
            FSizeX = (ushort) Math.Round(FSizeX * f);
			FSizeXmm *= f;
            if (FProportional) {
				FScaleY = (ushort) Math.Round(FScaleY * f);
                FSizeY = (ushort) Math.Round(FSizeY * f);
                FSizeYmm *= f;
            }
        }

		protected internal void SetScaleY(ushort Value) {
            // sets image vertical scale based on original image
            if (Value < 1) Value = 1;
            double f = (double) Value / FScaleY;
		    FScaleY = Value;
            FSizeY = (ushort) Math.Round(FSizeY * f);
            FSizeYmm *= f;
            if (FProportional) {
				FScaleX = (ushort) Math.Round(FScaleX * f);
				FSizeX = (ushort) Math.Round(FSizeX * f);
				FSizeXmm *= f;
			}
        }

		/// <summary>
		/// Values of zero or less, or unchanged values, are ignored; if the stored millimetres are
		/// 0 the ratio is 1 and only the millimetre value is set.
		/// </summary>
		protected internal void SetSizeXmm(double Value) {
			if (Value <= 0 || Value == FSizeXmm) return;

			double f;
			// For example, 50 mm set to 100 mm gives f=2, which doubles the twips and the scale.
			if (FSizeXmm > 0) f = Value / FSizeXmm;
			else f = 1;

			FSizeXmm = Value;
			FSizeX = (ushort) Math.Round(FSizeX * f);
            FScaleX = (ushort) Math.Round(FScaleX * f);
            if (FProportional) {
				FSizeYmm *= f;
				FSizeY = (ushort) Math.Round(FSizeY * f);
				FScaleY = (ushort) Math.Round(FScaleY * f);
			}
		}

		protected internal void SetSizeYmm(double Value) {
            if (Value <= 0 || Value == FSizeYmm) return;

			double f;
            if (FSizeYmm > 0) f = Value / FSizeYmm;
            else f = 1;

			FSizeYmm = Value;
            FSizeY = (ushort) Math.Round(FSizeY * f);
            FScaleY = (ushort) Math.Round(FScaleY * f);
			if (FProportional) {
				FSizeXmm *= f;
				FSizeX = (ushort) Math.Round(FSizeX * f);
				FScaleX = (ushort) Math.Round(FScaleX * f);
			}
		}

		/// <summary>
		/// Width is capped at 3.5 and turned into twips at 20 per unit, so 1.5 becomes 30; a width
		/// that rounds to 0 forces the border type to none.
		/// </summary>
		protected internal void SetBorder(EkImageBorder Value) {
            FBorder.BrType = Value.BrType;

            if (Value.Width > 3.5) Value.Width = 3.5F;
            byte w = (byte)Math.Round(20.0 * Value.Width);
            if (w > 75) w = 75;
            FBorderTwips = w;
            if (w == 0) FBorder.BrType = EkImageBorderType.brNone;
            FBorder.ColorIndex = Value.ColorIndex;
        }

		/// <summary>
		/// The wanted twip width becomes a new scale, which SetScaleX then applies. With 2000 twips
		/// at scale 100, a target of 1000 gives scale 50. The scale is rounded first, so the result
		/// may not match the target exactly.
		/// </summary>
		public void FitScaleToX(ushort x) {
			if (x < 1) x = 1;
			double f = (double) x / FSizeX;
			SetScaleX((ushort) Math.Round(FScaleX * f));
		}

		public void FitScaleToY(ushort y) {
			if (y < 1) y = 1;
			double f = (double) y / FSizeY;
			SetScaleY((ushort) Math.Round(FScaleY * f));
		}

		/// <summary>
		/// Resets the stored size as the 100% original and skips the proportional logic; the border
		/// is not changed.
		/// </summary>
		public void SetSizeXY(ushort x, ushort y,double Xmm, double Ymm) {
			// sets original image size
			FSizeX = x;
			FSizeY = y;
			FScaleX = 100;
			FScaleY = 100;
			FSizeXmm = Xmm;
            FSizeYmm = Ymm;
		}

        /// <summary>
        /// Packs the three values into a border value so that SetBorder's clamping and twip
        /// conversion apply.
        /// </summary>
        public void SetBorderType(EkImageBorderType BrType, float BrWidth, ushort ColorIndex) {
			EkImageBorder b;
            b.BrType = BrType;
            b.Width = BrWidth;
            b.ColorIndex = ColorIndex;
            SetBorder(b);
        }
	} //EkImageFormat
}
