/*
 * Counts calls in PlayerPrefs and, on every twentieth call, slides a rating panel in over a
 * darkening backdrop; the player picks stars, then confirms. The caller invokes ShowRating and
 * learns from its return value whether the panel opened. ChoseStarRating records the choice that
 * ConfirmRating reads. Only a five-star confirmation stores the "hasrated" key, which makes every
 * later ShowRating return false at once, and any confirmation loads scene 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
 
public class RatingManager : MonoBehaviour
{
 
    private int given_rating;

    public GameObject rateBtn;

    public Image[] starImgs;

    public Sprite fullStar;
    public Sprite emptyStar;

    public GameObject container;

    public Image blackBG;
    public RectTransform body;
    public AnimationCurve smoothEnd;

    /// <summary>
    /// Calls needed before the panel opens; the stored counter resets to 0 each time it does.
    /// </summary>
    private int handCountShow = 20;

    public bool ShowRating()
    {
        if (PlayerPrefs.HasKey("hasrated"))
        {
            return false;
        }
        int handrate = 0;

        // Example: a stored 19 becomes 20 here, meets the threshold, and the counter is reset and
        // the panel shown; a stored 5 just becomes 6 and is saved.
        if (PlayerPrefs.HasKey("ratecalls"))
        {
            handrate = PlayerPrefs.GetInt("ratecalls");
        }
        handrate++;

        if (handrate >= handCountShow)
        {
            handrate = 0;
            PlayerPrefs.SetInt("ratecalls", 0);
            container.SetActive(true);
            StartCoroutine(ShowingRating());
            return true;
        }
        else
        {
            PlayerPrefs.SetInt("ratecalls", handrate);
            return false;
        }
    }

    IEnumerator ShowingRating()
    {

        // The first two Text children, inactive ones included, receive localized strings, so the
        // body needs at least two.
        body.GetComponentsInChildren<Text>(true)[0].text = Language.instance.Get(57);
        body.GetComponentsInChildren<Text>(true)[1].text = Language.instance.Get(58);

        Color color = new Color(0, 0, 0, 0);

        float t = 0;
        // t grows at twice the frame time, so the fade and slide last about half a second: the
        // backdrop reaches half alpha and the body moves from x=600 to 0 along the curve.
        while (t < 1)
        {
            color.a = t*0.5f;
            blackBG.color = color;
            body.anchoredPosition = new Vector2(600 - 600 * smoothEnd.Evaluate(t), 0);
            t += Time.deltaTime * 2;
            yield return null;
        }

        // Snaps to the end values, because the loop's last frame applied a t below 1.
        body.anchoredPosition = Vector2.zero;

        color.a = 0.5f;
        blackBG.color = color;
    }

    public void ChoseStarRating(int starnumber)
    {
        rateBtn.SetActive(true);
        given_rating = starnumber;
        

        // Fills stars 0 to starnumber-1 and empties the rest, so starImgs needs at least five
        // entries; for example, 3 gives three full and two empty.
        for (int i = 0; i < 5; i++)
        {
            if (i < starnumber)
            {
                starImgs[i].sprite = fullStar;
            }
            else
            {
                starImgs[i].sprite = emptyStar;
            }
        }
    }

    public void ConfirmRating()
    {
        body.gameObject.SetActive(false);

        // Lower ratings are not stored, so the panel can appear again after another twenty calls.
        if (given_rating == 5)
        {
            PlayerPrefs.SetString("hasrated", "yes");
            Application.OpenURL("https://play.google.com/store/apps/details?id=com.NordaVia.Domino&showAllReviews=true");
        }
        SceneManager.LoadScene(1);
    }

}
