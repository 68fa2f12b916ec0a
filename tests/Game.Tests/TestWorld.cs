using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// A fresh engine world for each test, with saved data in a folder of its own.
	public abstract class TestWorld : IDisposable
	{
		protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		protected TestWorld()
		{
			Engine.Reset();
			Application.persistentDataPath = dataFolder;
		}

		public void Dispose()
		{
			Engine.Reset();
			if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
		}
	}
}
