using SyvaNix.WelraTro.Components;

namespace SyvaNix.WelraTro.Managers
{
    public partial class MapManager
    {
        /// <summary>
        /// Gathers the loaded map's breakable props, floor tiles and static meshes;
        /// DeinitMapObjects clears them.
        /// </summary>
        private void InitMapObjects()
        {
            FindObjectsOfType<FoodCart>().ForEach(_contract.AllCarts.Add);
            FindObjectsOfType<FoodFridge>().ForEach(_contract.AllFridges.Add);
            FindObjectsOfType<FloorTile>().ForEach(_contract.AllTiles.Add);
            FindObjectsOfType<CollidableMesh>().ForEach(_contract.AllCollidableMeshes.Add);
        }
    }
}
