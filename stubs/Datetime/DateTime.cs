// Stand-in for the timestamp type of the Ixvera.IFace.Datetime module: one point in time, in ticks.
namespace Ixvera.IFace.Datetime
{
    public class DateTime
    {
        public long Ticks { get; set; }

        public DateTime()
        {
        }

        public DateTime(DateTime orig)
        {
            Ticks = orig.Ticks;
        }

        public static bool operator== (DateTime lhs, DateTime rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            if (lhs is null || rhs is null)
            {
                return false;
            }
            return lhs.Ticks == rhs.Ticks;
        }

        public static bool operator!= (DateTime lhs, DateTime rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object obj)
        {
            return obj is DateTime && this == (DateTime) obj;
        }

        public override int GetHashCode()
        {
            return Ticks.GetHashCode();
        }

        public override string ToString()
        {
            return "DateTime; ticks=" + Ticks.ToString();
        }
    }
}
