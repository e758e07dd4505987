namespace GlobalGameJam2019
{
    public enum Animal
    {
        /// <summary>
        /// The owner of a territory that nobody owns.
        /// </summary>
        None,
        Wolf
    }
}
