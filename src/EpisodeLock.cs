/*
 * Drives the lock and wormhole gate that leads to the next episode. Set_WormHoleOpen shows one of
 * three visual states: open, closed, or end with clouds. A click runs CheckEpisoceUnlock, which
 * either asks the server to open the next episode or moves the current episode forward locally.
 * b_ing blocks re-entry; on the server path it is cleared only inside the bridgeComplete callback,
 * so further clicks do nothing until that callback runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class EpisodeLock : MonoBehaviour
{
    public GameObject      obj_WormHoleOn;
    public GameObject      obj_WormHoleOff;
    public GameObject      obj_WormHoleEnd;
    public GameObject      obj_Cloud;

    EpisodeData            epData;
    bool                   b_OpenState;
    /// <summary>
    /// Set while an unlock is in progress so repeated clicks cannot send several requests.
    /// </summary>
    bool                   b_ing;

    public void Set_Position ( int _index )
    {
        transform.localPosition = STAGEPOSITION.EpisodeLockPosition.GetLockPosition(_index);
    }

    public void Set_WormHoleOpen ( bool _open, bool _animate, bool _end = false )
    {
        obj_Cloud.SetActive ( false );
        obj_WormHoleEnd.SetActive ( false );

        if ( _open == true )
        {
            obj_WormHoleOn.SetActive ( true );

            if ( _animate == true )
            {
                Singleton<SoundManager>.instance.PlaySound ( "main_portal" , false , 0f, true );

                // In the animated case both objects are shown, and the coroutine hides the closed
                // one after 0.4 seconds, so the open wormhole appears from behind it.
                obj_WormHoleOff.SetActive ( true );
                StartCoroutine ( Cor_OpenWormHole () );
            }
            else
            {
                obj_WormHoleOff.SetActive ( false );
            }
        }
        else
        {
            obj_WormHoleOn.SetActive ( false );

            if ( _end == true )
            {
                obj_Cloud.SetActive ( true );
                obj_WormHoleEnd.SetActive ( true );
                obj_WormHoleOff.SetActive ( false );
            }
            else
            {
                obj_WormHoleOff.SetActive ( true );
            }
        }
    }

    IEnumerator Cor_OpenWormHole ()
    {
        yield return new WaitForSeconds ( 0.4f );
        obj_WormHoleOff.SetActive ( false );
        yield break;
    }

    public void CheckEpisoceUnlock()
    {
        if(b_ing)
        {

            return;
        }

        // The last episode has no next episode to open.
        if(EpisodeManager.episode.focusEpisode == GlobalDataManager.maxEpisodeCount - 1)
        {
            return;
        }

        //접근을 시도하는 에피소드가 유저의 마지막에피소드이고
        //유저의 마지막에피소드의 마지막(보스)스테이지의 별이 0보다 크면 언락을 요청한다.
        if( EpisodeManager.episode.focusEpisode == GlobalDataManager.UserData.userMaxEpisode && GlobalDataManager.UserData.userMaxStage == (EpisodeManager.episode.focusEpisode * 17) + 16 && Singleton<UIManager>.instance.GetStageData(GlobalDataManager.UserData.userMaxStage).star > 0)
        {
            //서버에 에피소드 오픈을 요청.
            //서버에 갱신된 데이터를 적용
            //UI를 업데이트
            b_ing = true;
            
            // The server path only runs when the focused episode is the user's highest and its
            // last stage (episode × 17 + 16) has at least one star. For example, episode 2 needs
            // stage 50.
            RequestEpisodeOpen();
        }
        else
        {
            b_ing = true;

            // In every other case no request is sent; the current episode moves forward by one and
            // the panel is reinitialised. Each episode has 17 stages, so the first stage is
            // episode × 17; for example, episode 3 starts at 51.
            EpisodeManager.episode.focusEpisode = GlobalDataManager.UserData.userCurEpisode + 1;
            GlobalDataManager.UserData.userCurEpisode++;
            GlobalDataManager.UserData.userCurStage = GlobalDataManager.UserData.userCurEpisode * 17;
            EpisodeManager.episode.Init(GlobalDataManager.UserData.userCurEpisode, true);

            b_ing = false;
        }
    }

    private void RequestEpisodeOpen()
    {
        ToS_episodeopen tosEpisodeOpen = new ToS_episodeopen();

        Singleton<NetworkManager>.instance.sendPacket(tosEpisodeOpen, (ToC_Base res) =>
        {

            // The response is not applied straight away but stored in bridgeComplete, which
            // showBridgeCut's sequence runs later before the Episode scene is reloaded.
            EpisodeManager.episode.bridgeComplete = () =>
            {
                ToC_episodeopen tocEpisodeOpen = (ToC_episodeopen)res;

                // Max and current values are both set to the response values minus one, so the
                // reloaded scene opens on the newly unlocked episode.
                GlobalDataManager.UserData.userMaxEpisode = tocEpisodeOpen.maxEpisode - 1;
                GlobalDataManager.UserData.userMaxStage = tocEpisodeOpen.maxStage - 1;

                GlobalDataManager.UserData.userCurEpisode = tocEpisodeOpen.maxEpisode - 1;
                GlobalDataManager.UserData.userCurStage = tocEpisodeOpen.maxStage - 1;

                Singleton<UIManager>.instance.b_UnlockFlag = true;
                EpisodeManager.Guard.SetActive(false);
                b_ing = false;
                EpisodeManager.episode.bridgeComplete = null;
                Singleton<SceneManager>.instance.ChangeScene("Episode");
            };
            EpisodeManager.episode.showBridgeCut();
        });
    }

    public void Clicked_EpisodeLock()
    {
        CheckEpisoceUnlock();
    }

}
