/*
 * Adds a guard extension that throws ArgumentException naming both parameters when the first
 * integer exceeds the second.
 */
using System;
using Ardalis.GuardClauses;

namespace Ardalis.GuardClauses
{
    public static class CustomGuardClauses
    {
        public static void FirstIsGreaterThanSecond(this IGuardClause guardClause, int first, int second, string firstName, string secondName)
        {
            // Equal values pass.
            if (first > second)
            {
                throw new ArgumentException($"{firstName} must be less than or equal to {secondName}");
            }
        }
    }
}
