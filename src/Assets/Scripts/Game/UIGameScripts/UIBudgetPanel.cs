/*
 * Tracks the budget for placing units and shows it in BudgetText, reachable through the static
 * Instance. Start takes the budget from BattleController in campaign mode, or shows an unlimited
 * label otherwise. CheckBudget both tests and charges: it deducts the cost when it can be paid,
 * and otherwise blinks the text through a coroutine. PayBackBudget adds an amount back and
 * redraws.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System.Globalization;
using JetBrains.Annotations;

public class UIBudgetPanel : MonoBehaviour
{
    #region Private Serialized Members
    /// <summary>
    /// Seconds between blink toggles, counted in real time, so slowed or sped-up game time does not
    /// change the blink rate.
    /// </summary>
    [SerializeField] private float _budgetBlinkCooldown = 0.3f;
    /// <summary>
    /// Number of visibility toggles; the coroutine forces the text visible afterwards, so an odd
    /// count still ends shown.
    /// </summary>
    [SerializeField] private int _budgetNbBlinks = 4;
    #endregion Private Serialized Members



    #region Private Members
    private int _currentBudget;
    private bool _blinkRunning;
    private Coroutine _budgetBlinkCoroutine;
    #endregion Private Members



    #region Public Members
    [HideInInspector]
    public static UIBudgetPanel Instance;
    public TextMeshProUGUI BudgetText;
    #endregion Public Members



    #region Unity Methods
    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void Start()
    {
        InitBudget();
    }
    #endregion Unity Methods



    #region Public Methods
    public bool CheckBudget(int cost)
    {
        // Spending down to exactly zero is allowed; e.g. budget 100 and cost 120 give -20, so the
        // purchase is refused and nothing is deducted.
        bool canPay = (_currentBudget - cost) >= 0;

        if (!canPay)
        {
            StartBudgetBlink();
        }
        else
        {
            _currentBudget -= cost;
            UpdateBudgetDisplay(_currentBudget);
        }

        return canPay;
    }

    public void PayBackBudget(int payBackCost)
    {
        _currentBudget += payBackCost;
        UpdateBudgetDisplay(_currentBudget);
    }
    #endregion Public Methods



    #region Private Methods
    private void InitBudget()
    {
        if (CampaignManager.Instance.IsCampaign)
        {
            _currentBudget = BattleController.Instance.CampaignBudget;
            UpdateBudgetDisplay(_currentBudget);
        }
        else
        {
            BudgetText.text = "$UNLIMITED";
        }
    }

    private void UpdateBudgetDisplay(int budget)
    {
        // "N0" with the invariant culture groups thousands with commas and drops decimals, e.g.
        // 12500 shows as "$12,500".
        BudgetText.text = "$" + budget.ToString("N0", CultureInfo.InvariantCulture);
    }

    private void StartBudgetBlink()
    {
        // The guard stops a second blink coroutine from starting when purchases fail in quick
        // succession, which would toggle the text out of phase.
        if (!_blinkRunning)
        {
            _budgetBlinkCoroutine = StartCoroutine(BudgetBlinkCoroutine());
        }
    }
    #endregion Private Methods



    #region Coroutines
    private IEnumerator BudgetBlinkCoroutine()
    {
        _blinkRunning = true;

        for (int i = 0; i < _budgetNbBlinks; i++)
        {
            BudgetText.enabled = !BudgetText.enabled;

            yield return new WaitForSecondsRealtime(_budgetBlinkCooldown);
        }

        // Restores visibility whatever the parity of the toggle count.
        BudgetText.enabled = true;
        _blinkRunning = false;
    }
    #endregion Coroutines
}
