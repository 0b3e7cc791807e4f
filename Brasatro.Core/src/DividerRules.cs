namespace Brasatro.Core
{
    /// <summary>
    /// Divizoarea: împarte aluatul frământat în porții, câte una pe rând, când ieșirea e liberă. Un singur aluat odată: următorul intră după ultima porție.
    /// </summary>
    public sealed class DividerRules
    {
        public const int Pieces = 4;
        public const float CutSeconds = 1.5f;
        float _t;

        public int Left { get; private set; }
        public bool CanAccept => Left == 0;

        public bool Accept(DoughState s)
        {
            // Only kneaded dough is taken, and only once the previous dough is fully cut.
            if (!CanAccept || s != DoughState.Kneaded) return false;
            Left = Pieces;
            _t = 0f;
            return true;
        }

        public bool Tick(float dt, bool outputFree)
        {
            if (Left == 0)
            {
                return false;
            }

            // The timer is capped so a blocked output does not bank time. Once the output frees,
            // the waiting piece comes out on that tick. Four pieces take at least 6 s.
            _t = System.Math.Min(_t + dt, CutSeconds);
            if (_t < CutSeconds || !outputFree)
            {
                return false;
            }

            _t = 0f;
            Left--;
            return true;
        }

        public MachineState State => Left <= 0 ? MachineState.Idle : MachineState.Working;
    }
}
