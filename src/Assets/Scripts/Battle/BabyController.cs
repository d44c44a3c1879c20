using UnityEngine;

public class BabyController : MonoBehaviour
{
    #region Private Members
    private Vector3 _setupPosition;
    private Quaternion _setupRotation;
    #endregion Private Members



    #region Unity Methods
    private void Awake()
    {
        // Taken here so ResetBaby has a place even if no battle starts.
        KeepSetupPlace();
    }
    #endregion Unity Methods



    #region Public Methods
    /// <summary>
    /// The baby is where the zombies go: it becomes the pathfinding goal, and its setup place is kept for the reset.
    /// </summary>
    public void InitBabyForBattle()
    {
        // Taken again so a reset returns the baby to where it stood at battle start.
        KeepSetupPlace();
        PathfindingManager.Instance.PathfindingGoalPosition = transform.position;
    }

    public void ResetBaby()
    {
        transform.position = _setupPosition;
        transform.rotation = _setupRotation;
    }
    #endregion Public Methods



    #region Private Methods
    private void KeepSetupPlace()
    {
        _setupPosition = transform.position;
        _setupRotation = transform.rotation;
    }
    #endregion Private Methods
}
