/*
 * A UILabel that builds its text from a key and fits font and size to the current locale. With a
 * true-type font, Awake doubles the font size, spacing, effect distance and fixed widget size, and
 * halves the transform scale, so text is drawn at double resolution but keeps the same size on
 * screen. Awake then registers the label with the Localizer singleton and applies the current
 * locale. Setting text stores a key and runs onChangeLocale, which builds the string. makeChange
 * then picks the font and size, and applyText writes the string to the label or to a parent
 * UIInput.
 */
using UnityEngine;

public class BTLabel : UILabel
{
    public bool usingStrTable = false;

	public bool bold = false;
	public bool italic = false;
    public string labelKey = null;
	public int maxTextLength;
	object[] args = null;

	const float pivotMinX = 640f;
	const float pivotMinY = 1136f;

	const float pivotMaxX = 1280f;
	const float pivotMaxY = 2272f;

	bool _forceFont;
	/// <summary>
	/// -1 means the size has not been captured yet. It is read once, before any doubling, so each
	/// later size is computed from the authored value.
	/// </summary>
	int originalFontSize = -1;

    protected override void Awake ()
	{
		if (originalFontSize == -1)
		{
			originalFontSize = fontSize;
		}

		if (Application.isPlaying)
		{
	        Singleton<Localizer>.instance.registerElement(this);
			if (trueTypeFont != null)
			{
				// Example: an authored size of 24 becomes 48. At the halved scale applied below,
				// it still shows at 24 on screen.
				fontSize = originalFontSize * 2;

				spacingX *= 2;
				spacingY *= 2;

				effectDistance *= 2f;

				floatSpacingX *= 2f;
				floatSpacingY *= 2f;

				// Only the fixed-size overflow modes are scaled here, because the resize modes set
				// their own width or height.
				if (overflowMethod != Overflow.ResizeFreely && overflowMethod != Overflow.ResizeHeight)
				{
					if (isAnchored == false)
					{
						width *= 2;
						height *= 2;
					}
					else
					{
						// The anchor offsets are read before resizing. The side matching the pivot
						// keeps its offset, and the opposite side's offset is doubled. Example
						// with a left pivot, l=10 and r=-20: left stays 10 and right becomes -40.
						// Only the first pivot test that matches is applied.
						int l = leftAnchor.absolute;
						int r = rightAnchor.absolute;
						int t = topAnchor.absolute;
						int b = bottomAnchor.absolute;

						width *= 2;
						height *= 2;

						if (TutorType2.isLeft(pivot))
						{
							leftAnchor.absolute = l;
							rightAnchor.absolute = (r * 2);
						}
						else if (TutorType2.isRight(pivot))
						{
							rightAnchor.absolute = r;
							leftAnchor.absolute = (l * 2);
						}
						else if (TutorType2.isTop(pivot))
						{
							topAnchor.absolute = t;
							bottomAnchor.absolute = (b * 2);
						}
						else if (TutorType2.isBottom(pivot))
						{
							bottomAnchor.absolute = b;
							topAnchor.absolute = (t * 2);
						}
					}
				}

				float scale_x = 0.5f;
				float scale_y = 0.5f;

				Vector3 scale = transform.localScale;
				scale.x *= scale_x;
				scale.y *= scale_y;
				transform.localScale = scale;
			}
			onChangeLocale(Singleton<Localizer>.instance.getCurrentLocale());
		}		
        base.Awake();

    }

	void Start()
	{
		base.Start ();
	}

	void OnDestroy()
	{
		if (Application.isPlaying)
		{
			Singleton<Localizer>.instance.unregisterElement(this);
		}
	}

	public void forceFont(string targetText)
	{
		// The flag is cleared so this one call runs. After that, makeChange returns at once for
		// this label, so later locale changes no longer change its font or size.
		_forceFont = false;
		makeChange(Singleton<Localizer>.instance.getCurrentLocale(), targetText);
		_forceFont = true;
	}

	public void makeChange(Localizer.Locale locale, string newStr)
	{
		if (_forceFont)
		{
			return;
		}

		// Strings flagged by StringHelper.isSpecialAlpha use the EN font and size ratio, whatever
		// the active locale is.
		bool isSpecialAlpha = StringHelper.isSpecialAlpha (newStr);

		Localizer.Locale appliedLocale = locale;

		if (isSpecialAlpha == true)
		{
			appliedLocale = Localizer.Locale.EN;
		}

		// The font list is indexed by the locale enum's integer value.
		Font usingFont = Singleton<Localizer>.instance.fonts[(int)appliedLocale];

		applyLocaleFontRatio(appliedLocale);

		UIInput input = NGUITools.FindInParents<UIInput>(this.gameObject);
		// For the label of a UIInput, the font is set through input.label. A font is applied only
		// when no bitmap font is set and the true-type font differs.
		if (input !=  null && input.label == this)
		{
			if (input.label.bitmapFont == null && input.label.trueTypeFont != usingFont)
			{
				input.label.trueTypeFont = usingFont;
			}
		}
		else
		{
			if (bitmapFont == null && trueTypeFont != usingFont)
			{
				trueTypeFont = usingFont;
			}
		}
	}

	public void applyText(string newStr)
	{
		UIInput input = NGUITools.FindInParents<UIInput>(this.gameObject);
		if (input !=  null && input.label == this)
		{
			input.defaultText = newStr;
		}
		else
		{
        	base.text = newStr;
		}
	}

	public void onChangeLocale(Localizer.Locale locale)
	{
		string new_text = null;
		// Without the string table, labelKey itself is the text shown.
		if (!usingStrTable)
			new_text = labelKey;
		else
		{
	        new_text = MasterData.instance.getString(labelKey);
	        if (new_text == null)
	        {
	            // A missing key produces visible placeholder text that names the key.
	            new_text = string.Format("no string in table({0})", labelKey);
			}
	        else if (this.args != null)
	        {
	            new_text = string.Format(new_text, args);
	        }
		}
		// Truncation runs before the bold/italic markup is added, so the markup is not cut off.
		if (maxTextLength > 0)
			new_text = StringHelper.limitStringCount(new_text, maxTextLength);
		new_text = StringHelper.makeRichString(new_text, bold, italic);

		makeChange(locale, new_text);
		applyText(new_text);
	}
	
	/// <summary>
	/// This hides the base property. The getter returns the displayed text, but the setter stores a
	/// key, so reading back may not give what was set. Outside play mode, only the key is stored.
	/// </summary>
	public new string text
	{
		get
		{
			return base.text;
		}
		set
		{
			labelKey = value;
			if( Application.isPlaying == false )
				return;
			onChangeLocale( Singleton<Localizer>.instance.getCurrentLocale() );
		}
	}

	/// <summary>
	/// args must be stored before text is assigned, because the setter formats at once. The args
	/// stay in place for later keys.
	/// </summary>
	public void Format(string key, params object[] arg)
	{
		args = arg;
		text = key;
	}

	public void applyLocaleFontRatio(Localizer.Locale appliedLocale)
	{
		if (originalFontSize == -1)
		{
			originalFontSize = fontSize;
		}

		if (trueTypeFont != null)
		{
			float nowRatio = 1f;

			// Example with originalFontSize 20, so the base is 40: KR gives 36, clamped up to 40;
			// JP gives 36, which stays above its minimum of 34; EN gives 40.
			int min_size = 40;
			Localizer.Locale currLocale = Singleton<Localizer>.instance.getCurrentLocale ();

			switch (appliedLocale)
			{
			case Localizer.Locale.KR: nowRatio = 0.9f; break;
			case Localizer.Locale.EN: nowRatio = 1.0f; break;
			case Localizer.Locale.JP: nowRatio = 0.9f; min_size = 34; break;
			}
			// The size is always computed from the authored size times two, so repeated calls do
			// not compound.
			int value = (int)((float)(originalFontSize * 2) * nowRatio);

			if (value < min_size)
				value = min_size;

			fontSize = value;
		}
	}
}
