/*
 * Drives scene changes behind a loading popup. ChangeScene starts Cor_ChangeScene, which blocks
 * the escape key, opens the popup and frees memory. It then runs PopupManager's pre-change hook
 * and loads the scene asynchronously while updating the progress bar. The completion callback
 * clears inter-scene data and lowers b_SceneLoading. The popup stays open until closeLoadingPopup
 * runs; its close callback fires the registered loadingPopupClose action, undoes the escape-key
 * increment and calls PopupManager.afterChangeScene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class SceneManager : Singleton<SceneManager>
{
    #region Variables
    public bool b_SceneLoading;
    public Action loadingPopupClose;

    /// <summary>
    /// Simulated progress for Ingame loads; it is a public field, so other code can read the
    /// current value.
    /// </summary>
    public float progress;
    #endregion

    #region Scene Load Method
    public void setLoadingPopupClose(Action action)
    {
        this.loadingPopupClose = action;
    }

    public void ChangeScene(string sceneName, Action callback = null)
    {
        this.StartCoroutine(Cor_ChangeScene(sceneName, () =>
        {
            if (callback != null)
            {
                callback();
            }

            InterSceneData.clearTable();

            System.GC.Collect();
            Resources.UnloadUnusedAssets();

            this.b_SceneLoading = false;
        }));

        // The coroutine runs up to its first yield inside StartCoroutine, so the flag is raised
        // after that first step has already happened.
        this.b_SceneLoading = true;
    }

    public string GetRunningSceneName()
    {
        return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
    }
    #endregion
    #region Popup Close
    private PopupLoading popup_Loading = null;

    public void closeLoadingPopup()
    {
        if (popup_Loading == null) return;
        // Returning early also skips the escape-key decrement, so that counter only drops when a
        // visible popup actually closes.
        if (!popup_Loading.gameObject.activeSelf) return;

        Singleton<PopupManager>.instance.Close(popup_Loading.gameObject, 0f, () =>
        {
            if (this.loadingPopupClose != null)
            {
                this.loadingPopupClose();
            }

            Singleton<PopupManager>.instance.disableEscapeKey--;
            Singleton<PopupManager>.instance.afterChangeScene();
        }, false);
    }
    #endregion
    #region Load Scene
    public IEnumerator ChangeSceneWithOutLoadingPanel(string sceneName)
    {
        // Unlike Cor_ChangeScene, this cleans up when leaving Ingame rather than when entering it.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Ingame")
            cleanupInGameStuff();

        AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);

        while (!async.isDone)
        {
            // This relies on popup_Loading having been opened by an earlier Cor_ChangeScene.
            popup_Loading.SetProgressValue(async.progress);
            yield return true;
        }

        popup_Loading.SetProgressValue(1f);
        yield return async;
    }

    IEnumerator Cor_ChangeScene(string sceneName, Action callback = null)
    {
        // Clears any action left from a previous change. Because this runs synchronously inside
        // ChangeScene, an action registered after ChangeScene returns is kept.
        this.loadingPopupClose = null;

        // This is balanced by the decrement in closeLoadingPopup's close callback.
        Singleton<PopupManager>.instance.disableEscapeKey++;

        string prevSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        string currentSceneName = sceneName;

        if (prevSceneName == "Episode" && EpisodeManager.pushBoard != null)
        {
            EpisodeManager.pushBoard.turnOff();
        }

        if (prevSceneName == "Title" && currentSceneName == "Episode")
        {
            Growthy.Growthy.UserLoginType type = Growthy.Growthy.UserLoginType.Anonymous;

            if (Singleton<UIManager>.instance.loginType == LOGINTYPE.FACEBOOK)
            {
                type = Growthy.Growthy.UserLoginType.Normal;
            }

            Singleton<GrowthyWrapper>.instance.sendLogin(GlobalDataManager.UserData.mid, type);
        }

        Debug.Log("change scene : " + currentSceneName);

        popup_Loading = Singleton<PopupManager>.instance.Open<PopupLoading>(false);
        popup_Loading.Init();

        // Waiting three frames gives the freshly opened popup time to render before the heavy work
        // starts.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        GC.Collect();
        yield return Resources.UnloadUnusedAssets();

        yield return Singleton<PopupManager>.instance.beforeChangeScene();

        GC.Collect();
        Resources.UnloadUnusedAssets();

        if (currentSceneName == "Ingame")
            cleanupInGameStuff();

        GC.Collect();
        Resources.UnloadUnusedAssets();

        Scene currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

        AsyncOperation async = null;
        async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);


        if (sceneName == "Ingame")
        {
            // Ingame progress is simulated. It rises 0.01 per frame up to about 0.2 (about 20
            // frames) while the scene loads, then 0.005 per frame toward 1 (about 160 more frames)
            // until SerialJobManager reports no pending jobs.
            progress = 0;

            while (!async.isDone)
            {
                popup_Loading.SetProgressValue(progress);

                if (progress < 0.2f)
                    progress += 0.01f;

                yield return null;
            }

            while (!SerialJobManager.IsJobClear())
            {
                popup_Loading.SetProgressValue(progress);

                if (progress < 1f)
                    progress += 0.005f;

                yield return null;
            }
        }
        else
        {
            while (!async.isDone)
            {
                popup_Loading.SetProgressValue(async.progress);
                yield return true;
            }
        }

        yield return async;

        popup_Loading.SetProgressValue(1f);

        SetQualitySelectType.SetQualityPreLoadObject();
        // The one-second pause comes after the quality preload and before the completion callback
        // runs.
        yield return new WaitForSeconds(1f);

        if (callback != null)
        {
            callback();
        }
    }

    void cleanupInGameStuff()
    {
        EffectHelper.cleanUp();
        Singleton<SoundManager>.instance.clearSound();
    }
    #endregion
}
