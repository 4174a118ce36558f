/*
 * Contract for a disposable traverser that reports validity and enumerates directories.
 */
using System;
using System.Collections;

namespace NTFSTraverser
{
	public interface INTFSTraverser : IDisposable
	{
		bool IsValid { get; set; }

		IEnumerator GetEnumerator();
	}
}
