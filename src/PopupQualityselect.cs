/*
 * Lets the player pick low or high quality, mirroring the choice in two check marks and saving it
 * only on OK. m_IsHighQuality starts false, so every opening shows low as checked; Clicked_Ok
 * stores HighResolution as 1 or 0, sets BTBuildHelper.b_HighFlag and closes.
 */
using UnityEngine;

public class PopupQualityselect : MonoBehaviour
{
	[SerializeField]
	private GameObject m_CheckedLow = null;

	[SerializeField]
	private GameObject m_CheckedHigh = null;

	private bool			m_IsHighQuality = false;
	
	void Awake() {
		SetQuality ();
	}

	private void SetQuality()
	{
		if( m_CheckedLow != null )
		{
			m_CheckedLow.SetActive( !m_IsHighQuality );
		}

		if( m_CheckedHigh != null )
		{
			m_CheckedHigh.SetActive( m_IsHighQuality );
		}
	}

	public void Clicked_Low()
	{
		// Selecting the current choice does nothing.
		if( m_IsHighQuality == false ) return;

		m_IsHighQuality = false;
		SetQuality ();
	}

	public void Clicked_High()
	{
		if( m_IsHighQuality == true ) return;

		m_IsHighQuality = true;
		SetQuality ();
	}

	public void Clicked_Ok()
	{
		PlayerPrefs.SetInt ("HighResolution", m_IsHighQuality ? 1 : 0);
		BTBuildHelper.b_HighFlag = (m_IsHighQuality);

		Singleton<PopupManager>.instance.Close(gameObject, 0, null, false);
	}
}
