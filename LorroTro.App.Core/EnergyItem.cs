/*
 * Pairs a filter UUID with a numeric value.
 */
using System;

namespace LorroTro.App.Core
{
    public class EnergyItem
    {
        public Guid FilterUUID { get; set; }
        public double Value { get; set; }
    }
}
