/*
 * Shows the remaining time as MM:SS, visible only in TIMELIMIT stages. SetTimeUI splits seconds
 * into minutes and seconds, e.g. 125 becomes "02:05", and colours the text red at 5 seconds or
 * less, yellow otherwise.
 */
using UnityEngine;

public class TimeUI : MonoBehaviour
{
    public BTLabel txt_Time;
    int minute = 0;
    int second = 0;

    public void SetStyleTimeUI(string _style)
    {
        switch (_style)
        {
            case "normal":
            case "finale":
                transform.gameObject.SetActive(false);
                break;
            case "TIMELIMIT":
                transform.gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }

    public void SetTimeUI(int _Time)
    {
        minute = _Time / 60;
        second = _Time % 60;

        if (_Time <= 5)
            txt_Time.color = new Color(251.0f / 255.0f, 75.0f / 255.0f, 79.0f / 255.0f);
        else
            txt_Time.color = new Color(252.0f / 255.0f, 219.0f / 255.0f, 61.0f / 255.0f);

        txt_Time.text = string.Format("{0:00}:{1:00}", minute, second);
    }
}
