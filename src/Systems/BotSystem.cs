/*
 * Spreads bot AI checks over frames. The bots from the player manager are split into consecutive
 * groups, with one grouping for food checks and one for player checks. Two coroutines each process
 * one group per frame and cycle through the groups while the component is enabled. With N groups,
 * each bot is checked once every N frames. OnDisable empties the groups and the manager's bot
 * collection.
 */
using System.Collections;
using System.Collections.Generic;
using SyvaNix.WelraTro.Components;
using SyvaNix.WelraTro.Managers;
using Common;
using UnityEngine;
using UniRx;
using UnityEngine.Serialization;

namespace SyvaNix.WelraTro.Systems
{
  public class BotSystem : MonoBehaviour
  {
    #region INSPECTOR

    [SerializeField]
    private int FoodStatsUpdatePortionsCount = 5;

    [SerializeField]
    private int PlayerStatsUpdatePortionsCount = 2;

    #endregion

    private ReactiveCollection<BotAiComponent> _bots;
    private List<BotAiComponent>[] _foodStatsUpdatePortions;
    private List<BotAiComponent>[] _playerStatsUpdatePortions;

    private void Awake()
    {
      // The arrays are sized from the inspector counts here; OnEnable may lower those counts
      // later, which leaves trailing groups unused.
      _foodStatsUpdatePortions = new List<BotAiComponent>[FoodStatsUpdatePortionsCount];
      _playerStatsUpdatePortions = new List<BotAiComponent>[PlayerStatsUpdatePortionsCount];

      for (var i = 0; i < _foodStatsUpdatePortions.Length; i++)
      {
        _foodStatsUpdatePortions[i] = new List<BotAiComponent>();
      }

      for (var i = 0; i < _playerStatsUpdatePortions.Length; i++)
      {
        _playerStatsUpdatePortions[i] = new List<BotAiComponent>();
      }
    }

    async void OnEnable()
    {
      _bots = App.Common.Resolve<CPlayerManager>().AllBots;
      if (_bots.Count == 0)
        return;

      // Lowering the count to the bot total keeps the dispatch loops from spending frames on empty
      // groups.
      if (FoodStatsUpdatePortionsCount > _bots.Count)
      {
        FoodStatsUpdatePortionsCount = _bots.Count;
        Debug.LogWarning("FoodStatsUpdatePortionsCount cant be more than bots total count");
      }

      if (PlayerStatsUpdatePortionsCount > _bots.Count)
      {
        PlayerStatsUpdatePortionsCount = _bots.Count;
        Debug.LogWarning("PlayerStatsUpdatePortionsCount cant be more than bots total count");
      }

      // Ceiling division: 7 bots in 5 groups gives a size of 2, so bots 0 to 6 land in groups 0,
      // 0, 1, 1, 2, 2, 3 and group 4 stays empty.
      var foodUpdatePortionSize = Mathf.CeilToInt(_bots.Count / ((float) FoodStatsUpdatePortionsCount));
      var playerUpdatePortionSize = Mathf.CeilToInt(_bots.Count / ((float) PlayerStatsUpdatePortionsCount));

      _bots.For((b, i) =>
      {
        _foodStatsUpdatePortions[i / foodUpdatePortionSize].Add(b);
        _playerStatsUpdatePortions[i / playerUpdatePortionSize].Add(b);
      });

      // Dispatch starts one second after enabling; OnEnable is async void, so Unity does not wait
      // for it.
      await OtherExtensions.GetAwaiter(System.TimeSpan.FromSeconds(1));

      StartCoroutine(nameof(DispatchFoodStatsUpdate));
      StartCoroutine(nameof(DispatchPlayerStatsUpdate));
    }

    void OnDisable()
    {
      _foodStatsUpdatePortions.ForEach(portion => portion.Clear());
      _playerStatsUpdatePortions.ForEach(portion => portion.Clear());
      // Also clears the manager's shared bot collection, so any other code reading AllBots sees it
      // empty.
      App.Common.Resolve<CPlayerManager>().AllBots.Clear();
    }

    IEnumerator DispatchFoodStatsUpdate()
    {
      // Disabling a MonoBehaviour does not stop its coroutines, so this check ends the loop after
      // the current cycle.
      while (enabled)
      {
        for (var i = 0; i < FoodStatsUpdatePortionsCount; i++)
        {
          _foodStatsUpdatePortions[i].ForEach(b => { b.CheckFoodInRadius(); });

          // Waits one frame between groups.
          yield return null;
        }
      }
    }

    IEnumerator DispatchPlayerStatsUpdate()
    {
      while (enabled)
      {
        for (var i = 0; i < PlayerStatsUpdatePortionsCount; i++)
        {
          _playerStatsUpdatePortions[i].ForEach(b => { b.CheckPlayersInRadius(); });

          yield return null;
        }
      }
    }
  }
}
