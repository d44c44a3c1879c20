/*
 * Keeps the game speed as an index into TimeSpeeds and writes Unity's Time.timeScale from it. A
 * global pause and an end-of-battle freeze each force the scale to 0 while the chosen index is
 * kept. Every change made through ApplyTimeSpeed also refreshes the battle UI, so
 * UIInBattleManager.Instance must already exist when Start runs.
 */
using System.Globalization;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    #region Singleton
    [HideInInspector]
    public static TimeManager Instance;


    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    #endregion

    public float[] TimeSpeeds = { 0.25f, 0.5f, 1f, 2f, 4f };
    public int NormalTimeSpeedIndex = 2;

    private int _currentTimeSpeedIndex;
    private bool _globalPause;
    private bool _frozenAtBattleEnd;

    public bool CanSpeedUp
    {
        get
        {
            // With the five default speeds the top index is 4, so speeding up stops at x4.
            return _currentTimeSpeedIndex < TimeSpeeds.Length - 1;
        }
    }

    private void Start()
    {
        ResetNormalTimeSpeed();
    }

    public void DecreaseTimeSpeed()
    {
        if (_currentTimeSpeedIndex > 0)
        {
            _currentTimeSpeedIndex--;
            ApplyTimeSpeed();
        }
    }

    public void IncreaseTimeSpeed()
    {
        if (CanSpeedUp)
        {
            _currentTimeSpeedIndex++;
            ApplyTimeSpeed();
        }
    }

    public void SetGlobalPause()
    {
        _globalPause = true;
        Time.timeScale = 0f;
    }

    public void UnsetGlobalPause()
    {
        _globalPause = false;
        ApplyTimeSpeed();
    }

    public void FreezeTimeBattleEnd()
    {
        _frozenAtBattleEnd = true;
        Time.timeScale = 0f;
    }

    public void ResetNormalTimeSpeed()
    {
        _frozenAtBattleEnd = false;
        _currentTimeSpeedIndex = NormalTimeSpeedIndex;
        ApplyTimeSpeed();
    }

    private void ApplyTimeSpeed()
    {
        // Either flag wins over the speed. Unpausing while still frozen at battle end keeps the
        // scale at 0 until ResetNormalTimeSpeed clears the freeze, and that reset leaves the pause
        // flag as it is.
        Time.timeScale = _globalPause || _frozenAtBattleEnd ? 0f : TimeSpeeds[_currentTimeSpeedIndex];
        // InvariantCulture makes the label read "x0.25" and not "x0,25" on machines that use a
        // comma for decimals.
        UIInBattleManager.Instance.TimeValueText.text = "x" + TimeSpeeds[_currentTimeSpeedIndex].ToString(CultureInfo.InvariantCulture);
        UIInBattleManager.Instance.UpdateTimeControlSpeedUpTitle();
    }
}
