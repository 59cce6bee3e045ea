/*
 * Sets up one episode background. It names the object IMG_BG_ followed by index+1 and reloads the
 * texture only when the loaded name differs. It then destroys any previous effect before placing a
 * new effect prefab for that episode, if one exists, under the same parent, so repeated calls do
 * not stack effects.
 */
using UnityEngine;

public class EpisodeBG : MonoBehaviour
{
	public UITexture	texture;
	public GameObject	effect;

	[SerializeField]
	private int			index;

	public void Set_EpBG ( int _index )
    {
        index           = _index;
        transform.name  = Singleton<UIManager>.instance.StringAdder ( "IMG_BG_" , (_index+1).ToString () );

        string      loadFileName    = string.Format ( "episode_BG_{0}" , _index + 1 );
        if ( texture.mainTexture == null || texture.mainTexture.name.Equals ( loadFileName ) == false )
        {
            texture.mainTexture = Singleton<ResourceManager>.instance.Load<Texture> ( "episodebg" , loadFileName , true );
        }

        if(effect != null)
        {
            Destroy(effect);
        }

        string strLoadFile  = string.Format ("OBJ_Ep_BG{0}", (_index + 1));        

        GameObject temp     = Singleton<ResourceManager>.instance.Load<GameObject>("episodeeffect", strLoadFile, false);
        if(temp != null)
        {
            effect = Instantiate(temp, transform.parent);
            // The copied effect is moved to the UI layer along with all its children, so the UI
            // camera draws it.
            GOHelper.setLayerRecursive(effect, LayerMask.NameToLayer("UI"));
        }
    }
}
