/*
 * Shows a message in a banner: the shadow fades in, a line grows to 440 wide and the text rises
 * from y=-120 to 0; it then holds and reverses. Each DisplayMsg starts its own coroutine, which
 * waits while another message is showing. The two shared flags queue the messages, and a waiting
 * message shortens the hold of the one on screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TextHelp : MonoBehaviour
{

    public Image shadow;
    public RectTransform line;
    public RectTransform textRect;
    private Text mainText;
    private bool isDisplaying;
    private bool newRequest;

    public AnimationCurve smoothInSmoothOut;

    /// <summary>
    /// All three parts start hidden, so only a displaying coroutine reveals them.
    /// </summary>
    void Awake()
    {
        mainText = textRect.GetComponent<Text>();
        shadow.gameObject.SetActive(false);
        line.gameObject.SetActive(false);
        mainText.gameObject.SetActive(false);
    }

    public void DisplayMsg(string msg, bool extraLong = false)
    {
        // Set before the coroutine starts, so a message already on screen ends its hold early.
        newRequest = true;
        StartCoroutine(DisplayCoroutine(msg, extraLong));
    }

    IEnumerator DisplayCoroutine(string msg, bool extraLong)
    {
        // When isDisplaying clears, the first waiting coroutine to resume claims the banner and
        // the others keep waiting.
        while (isDisplaying)
        {
            yield return null;
        }

        isDisplaying = true;
        newRequest = false;

        float t = 0;
        Color color = new Color(1, 1, 1, 0);
        shadow.gameObject.SetActive(true);
        line.gameObject.SetActive(true);
        mainText.gameObject.SetActive(true);
        mainText.text = msg;
        float p;
        while (t < 1)
        {
            p = smoothInSmoothOut.Evaluate(t);
            color.a = p;
            shadow.color = color;
            line.sizeDelta = new Vector2(p * 440, 1);
            textRect.anchoredPosition = new Vector2(0, -120 + 120 * p);

            // t grows at twice the frame time, so each transition takes about half a second.
            t += Time.deltaTime * 2;
            yield return null;
        }

        // Snaps to the final values, because the loop's last frame used a t below 1.
        color.a = 1;
        shadow.color = color;
        line.sizeDelta = new Vector2(440, 1);
        textRect.anchoredPosition = new Vector2(0, 0);



        // New requests do not shorten this half-second pause; after it, the hold lasts up to 2
        // seconds, plus 4 more when extraLong is set, and ends as soon as newRequest is set.
        yield return new WaitForSeconds(0.5f);


        t = 0;

        while((!newRequest) && t < 2 )
        {
            t += Time.deltaTime;
            yield return null;
        }

        if (extraLong)
        {
            t = 0;
            while ((!newRequest) && t < 4)
            {
                t += Time.deltaTime;
                yield return null;
            }
        }

        t = 0;
        while (t < 1)
        {
            p = smoothInSmoothOut.Evaluate(t);
            color.a = 1 - p;
            shadow.color = color;
            line.sizeDelta = new Vector2(440 - 440 * p, 1);
            textRect.anchoredPosition = new Vector2(0, -120*p);

            t += Time.deltaTime * 2;
            yield return null;
        }

        shadow.gameObject.SetActive(false);
        line.gameObject.SetActive(false);
        mainText.gameObject.SetActive(false);


        // Cleared last, so the next queued coroutine starts only after everything is hidden.
        isDisplaying = false;
    }
}
