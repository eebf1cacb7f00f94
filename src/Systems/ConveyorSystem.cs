/*
 * Its Start and Update are empty, so enabling it does nothing.
 */
using UnityEngine;

namespace SyvaNix.WelraTro.Systems
{
  public class ConveyorSystem : MonoBehaviour
  {
    #region LIFECYCLE

    private void Start()
    {
    }

    private void Update()
    {
    }

    #endregion
  }
}
