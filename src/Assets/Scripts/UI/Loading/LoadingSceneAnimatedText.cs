/*
 * Animates a loading label by cycling dot suffixes after a fixed prefix, using a coroutine started
 * in Start and stopped in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class LoadingSceneAnimatedText : MonoBehaviour
{
    #region Private Serialized Members
    [SerializeField] private string _loadingText = "LOADING ";
    [SerializeField] private string[] _loadingDotsArray = new string[] { ".  ", ".. ", "..." };
    [SerializeField] private float _loadingBattleDotsCooldown = 0.5f;
    #endregion Private Serialized Members



    #region Private Members
    private Coroutine _loadingDisplayCoroutine;
    #endregion Private Members



    #region Public Members
    public TextMeshProUGUI LoadingText;
    #endregion Public Members



    #region Unity Methods
    void Start()
    {
        _loadingDisplayCoroutine = StartCoroutine(DisplayLoadingBattleCoroutine());
    }

    private void OnDestroy()
    {
        StopCoroutine(_loadingDisplayCoroutine);
    }
    #endregion Unity Methods



    #region Coroutines
    private IEnumerator DisplayLoadingBattleCoroutine() 
    {
        // With the defaults the text goes "LOADING .  ", "LOADING .. ", "LOADING ..." and then
        // wraps back, and the padded suffixes keep its length constant.
        int dotsArrayIndex = 0;
        while (true)
        {
            LoadingText.text = _loadingText + _loadingDotsArray[dotsArrayIndex];
            dotsArrayIndex++;
            
            // The index wraps to zero after the last entry, and the array needs at least one entry
            // or the first read fails.
            if (dotsArrayIndex >= _loadingDotsArray.Length)
            {
                dotsArrayIndex = 0;
            }

            // The realtime wait keeps the animation running when Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(_loadingBattleDotsCooldown);
        }
    }
    #endregion Coroutines
}
