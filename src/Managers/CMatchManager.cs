/*
 * Declares the match contract: int-keyed storages of reactive player and food collections, flat
 * lists of players and foods, match results, match state and remaining ticks. RunMatch and
 * InitEntitiesStorage are input commands, and nothing in this file subscribes to them. Initialize
 * fetches the nested CMatchStats sub-contract through GetSub and exposes it as MatchStats.
 */
using SyvaNix.WelraTro.Components;
using UniRx;
using UnityEngine;

namespace SyvaNix.WelraTro.Managers
{
	public class CMatchManager : Common.Contract<CMatchManager>
	{
		#region Exposed Fields
		[Input]
		public readonly ReactiveCommand InitEntitiesStorage = new ReactiveCommand();

		[Output]
		public readonly ReactiveDictionary<int, ReactiveCollection<PlayerInfoComponent>> PlayersStorage = new ReactiveDictionary<int, ReactiveCollection<PlayerInfoComponent>>();
		[Output]
		public readonly ReactiveDictionary<int, ReactiveCollection<FoodInfoComponent>>   FoodStorage    = new ReactiveDictionary<int, ReactiveCollection<FoodInfoComponent>>();

		[Output]
		public readonly ReactiveCollection<PlayerInfoComponent> AllPlayers = new ReactiveCollection<PlayerInfoComponent>();
		[Output]
		public readonly ReactiveCollection<FoodInfoComponent>   AllFoods   = new ReactiveCollection<FoodInfoComponent>();

		[Output]
		public readonly ReactiveCollection<PlayerMatchResult>   MatchResults     = new ReactiveCollection<PlayerMatchResult>();
		[Output]
		public readonly ReactiveProperty<PlayerMatchResult>     SelfMatchResults = new ReactiveProperty<PlayerMatchResult>();

		/// <summary>
		/// A plain array rather than a reactive collection, so assigning or changing it notifies no
		/// one.
		/// </summary>
		public FoodInfoComponent[] AllFoodsCached;
		#endregion


		#region Inner Classes
		/// <summary>
		/// Per-match event counters stored as plain int properties with no change notification, so
		/// readers have to poll them.
		/// </summary>
		public class CMatchStats : Common.Contract<CMatchStats>
		{
			#region Exposed Properties
			public int EatenByEnemy { get; set; }
			public int EatenEnemies { get; set; }
			public int HitFire      { get; set; }
			public int HitFreeze    { get; set; }
			public int HitBomb      { get; set; }
			public int HitPoison    { get; set; }
			public int FellHole     { get; set; }
			public int EatEnergy    { get; set; }
			#endregion
		}
		#endregion



		#region Exposed Methods
		/// <summary>
		/// MatchStats stays null until this override has run.
		/// </summary>
		protected override void Initialize()
		{
			MatchStats = this.GetSub<CMatchStats>();
		}
		#endregion

		#region  Exposed Properties
		public CMatchStats MatchStats { get; private set; }
		#endregion


		#region Fields
		[Input]
		public readonly ReactiveCommand RunMatch = new ReactiveCommand();

		[Output]
		public readonly ReactiveProperty<MatchState> State = new ReactiveProperty<MatchState>();

		[Output]
		public readonly ReactiveProperty<int> RemainingTicks = new ReactiveProperty<int>();
		#endregion
	}
}
