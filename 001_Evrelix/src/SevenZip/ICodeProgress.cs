/*
 * Defines a progress callback interface that receives input and output sizes.
 */
using System;

namespace SevenZip
{
	[CLSCompliant(false)]
	public interface ICodeProgress
	{
		void SetProgress(long inSize, long outSize);
	};
}
