using System.Collections.Generic;
using Briletia;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Briletia.Tests
{
    public class CoreTests
    {
        class MemoryPreferences : IUserPreferences
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();
            public void SetInt(string key, int value) => values[key] = value;
            public int GetInt(string key) => values.TryGetValue(key, out var v) ? (int)v : 0;
            public void SetLong(string key, long value) => values[key] = value;
            public long GetLong(string key) => values.TryGetValue(key, out var v) ? (long)v : 0;
            public void SetBool(string key, bool value) => values[key] = value;
            public bool GetBool(string key) => values.TryGetValue(key, out var v) && (bool)v;
            public void SetString(string key, string value) => values[key] = value;
            public string GetString(string key) => values.TryGetValue(key, out var v) ? (string)v : "";
        }

        [Fact]
        public void RemoveLineEndings_joins_the_lines_of_its_example()
        {
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton<IUserPreferences>(new MemoryPreferences());

            Assert.Equal("a[1]", new SideMenuViewModel().RemoveLineEndings("a [\n  1]"));
        }
    }
}
