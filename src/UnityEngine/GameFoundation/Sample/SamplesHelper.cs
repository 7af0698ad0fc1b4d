using System;

namespace UnityEngine.GameFoundation.Sample
{
    /// <summary>
    /// A helper to check if Database defined in Project Settings is SampleDatabase or not.
    /// </summary>
    public class SamplesHelper
    {
        /// <summary>
        /// Verify the database defined in Game Foundation Project Settings.
        /// </summary>
        /// <returns>Return false if the database defined in the project settings isn't SampleDatabase</returns>
        public static bool VerifyDatabase()
        {
            string databaseName;
            // Any exception while reading the configured database name makes the check fail
            // instead of propagating.
            try
            {
                databaseName = GameFoundationSettings.database.name;
            }
            catch (Exception)
            {
                return false;
            }

            // The name must match exactly, including case.
            if (databaseName != "SampleDatabase")
            {
                return false;
            }

            return true;
        }
    }
}
