using System;

namespace Sage.PL.PWF.ApplicationLayer.TasksManagement
{
    /// <summary>
    /// Wyznacza nieakceptowalną ilość nieskończonych zadań wykonywanych w ciągu określonej krótkiej ilości sekund
    /// </summary>
    internal class TasksThreshold
    {
        /// <summary>
        /// Zero in either field switches the limit off; the parameterless constructor leaves both
        /// fields at zero.
        /// </summary>
        private ushort seconds;
        private ushort threshold;

        #region Constructors

        /// <summary>
        /// Tworzy wyłączony limit
        /// </summary>
        internal TasksThreshold() { }

        /// <summary>
        /// Tworzy obiekt wyznaczający nieakceptowalną ilość nieskończonych zadań wykonywanych w ciągu określonej krótkiej ilości sekund.
        /// Parametr seconds nie może być równy 0 i wyznacza długość odcinka czasu w sekundach, w którym kontrolowana jest ilość zadań nie zakończonych.
        /// Parametr threshold nie może być równy 0 i wyznacza nieakceptowalne wartości liczby wszystkich niezakończonych zadań.
        /// </summary>
        internal TasksThreshold(ushort seconds, ushort threshold)
        {
            if (seconds == 0)
                throw new ArgumentException("Wartość parametru musi być większa od 0.", "seconds");
            if (threshold == 0)
                throw new ArgumentException("Wartość parametru musi być większa od 0.", "threshold");

            this.seconds = seconds;
            this.threshold = threshold;
        }

        #endregion

        internal ushort Seconds
        {
            get { return this.seconds; }
            set { this.seconds = value; }
        }
        internal ushort Threshold
        {
            get { return this.threshold; }
            set { this.threshold = value; }
        }
        /// <summary>
        /// True when either value is zero. A limit applies only when both the window length and the
        /// task count are set, e.g. 10 seconds and 5 tasks.
        /// </summary>
        internal bool IsEmpty
        {
            get { return this.seconds == 0 || this.threshold == 0; }
        }
    }
}
