/*
 * Wipe step that stands for a random-data pass: it reports itself as random and displays the
 * localized Random text.
 */
using System;
using SettingsConfiguration.CustomMethodConfigure;
using SettingsConfiguration.Properties;

namespace SettingsConfiguration.MethodConfigure
{
    public class RandomSequenceWipeStep : WipeStep
    {
        public override bool IsRandomStep
        {
            get { return true; }
        }

        public override string ToString()
        {
            return Resources.Random;
        }
    }
}
