// Stand-in for the game's Mafi.Core assembly: a plain replacement so the mod runs outside the game.
using System.Collections.Generic;
using Mafi.Core.Entities.Static;

namespace Mafi.Core.Factory.Machines
{
    /// <summary>Work samples: CategoryA = steps worked with inputs, CategoryB = steps without.</summary>
    public readonly struct ProductivityCounts
    {
        public readonly long CategoryA;
        public readonly long CategoryB;

        public ProductivityCounts(long categoryA, long categoryB)
        {
            CategoryA = categoryA;
            CategoryB = categoryB;
        }

        public override string ToString()
        {
            return "fed " + CategoryA + ", unfed " + CategoryB;
        }
    }

    /// <summary>The closed months of a machine; YearlyRolling sums the last 12.</summary>
    public class ProductivityHistory
    {
        public const int MONTHS_PER_YEAR = 12;

        private readonly Queue<ProductivityCounts> m_months = new Queue<ProductivityCounts>();

        public ProductivityCounts YearlyRolling
        {
            get
            {
                long a = 0, b = 0;
                foreach (ProductivityCounts month in m_months)
                {
                    a += month.CategoryA;
                    b += month.CategoryB;
                }
                return new ProductivityCounts(a, b);
            }
        }

        internal void AddMonth(ProductivityCounts month)
        {
            m_months.Enqueue(month);
            while (m_months.Count > MONTHS_PER_YEAR) m_months.Dequeue();
        }
    }

    public class Machine : StaticEntity
    {
        public enum State
        {
            Running,
            OutputNotAvailable,
            InputsNotAvailable,
            PowerNotAvailable,
            PowerClusterNotAvailable,
            NoWorkers,
            PermanentlyStopped,
            Disabled,
            EmergencyStopped,
        }

        /// <summary>Simulation steps in one game month.</summary>
        public const int STEPS_PER_MONTH = 30;

        private int m_stepsThisMonth;

        public Machine(StaticEntityProto proto, Tile2i tile, int height = 0) : base(proto, tile, height) { }

        public State CurrentState { get; set; } = State.Running;

        /// <summary>Work samples of the ongoing month.</summary>
        public ProductivityCounts OngoingMonthlyData { get; private set; }

        public ProductivityHistory ProductivityCounterHistory { get; } = new ProductivityHistory();

        /// <summary>Counts one work sample of the ongoing month: fed (had its inputs) or not.</summary>
        public void RecordWork(bool fed)
        {
            ProductivityCounts o = OngoingMonthlyData;
            OngoingMonthlyData = fed
                ? new ProductivityCounts(o.CategoryA + 1, o.CategoryB)
                : new ProductivityCounts(o.CategoryA, o.CategoryB + 1);
        }

        /// <summary>
        /// One simulation step of a built machine: Running counts a fed sample, InputsNotAvailable
        /// an unfed one; every STEPS_PER_MONTH steps the month is closed into the history.
        /// </summary>
        internal void SimStep()
        {
            if (ConstructionState != ConstructionState.Constructed) return;
            if (CurrentState == State.Running) RecordWork(true);
            else if (CurrentState == State.InputsNotAvailable) RecordWork(false);
            m_stepsThisMonth++;
            if (m_stepsThisMonth < STEPS_PER_MONTH) return;
            m_stepsThisMonth = 0;
            ProductivityCounterHistory.AddMonth(OngoingMonthlyData);
            OngoingMonthlyData = default;
        }
    }
}
