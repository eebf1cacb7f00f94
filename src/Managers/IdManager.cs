namespace SyvaNix.WelraTro.Managers
{
    public static class IdManager
    {
        private static int _lastId;

        /// <summary>
        /// A new id, unique while the game runs.
        /// </summary>
        public static int CreateId()
        {
            return ++_lastId;
        }
    }
}
