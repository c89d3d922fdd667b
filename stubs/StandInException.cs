// SQL Server stand-in (not SQL Server): an error the stand-in itself raises, with its SQL Server number.
using System;

namespace SqlServerStandIn
{
    internal sealed class StandInException : Exception
    {
        public StandInException(int inNumber, string inMessage)
            : base(inMessage)
        {
            Number = inNumber;
        }

        public int Number { get; }
    }
}
