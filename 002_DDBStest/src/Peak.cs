namespace DDBS_test
{
    public class Peak
    {
        public double M { get; set; }
        public decimal V { get; set; }

        public Peak() { }

        public Peak(double M, decimal V)
        {
            this.M = M;
            this.V = V;
        }

        public override string ToString()
        {
            return M + ":" + V;
        }
    }
}
