namespace App.Messaging
{
    /// <summary>
    /// Rectangle given by two corner points.
    /// </summary>
    internal struct IntRect
    {
        public int X1;
        public int Y1;
        public int X2;
        public int Y2;

        public IntRect(int U1, int V1, int U2, int V2)
        {
            X1 = U1;
            Y1 = V1;
            X2 = U2;
            Y2 = V2;
        }
    }
}
