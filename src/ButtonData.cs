/*
 * Unity component whose click handler passes its stored Tag to an optional callback, if one is
 * set.
 */
using UnityEngine;

public class ButtonData : MonoBehaviour
{

	public object Tag;

	public delegate void OnClickWithTag( object tag );

	public OnClickWithTag OnClickWithTagCallback = null;

	public void OnClickTheButton()
	{
		if ( OnClickWithTagCallback != null )
		{
			OnClickWithTagCallback(Tag);
		}
	}
}
