/*
 * A sequence step whose Execute runs against a SequenceContext, yielding NextUpdate values as an
 * enumerator.
 */
using Base.Core;
using System.Collections.Generic;
namespace PhoenixPoint.Tactical.Sequencer
{
	public interface ISequenceAction
	{
		IEnumerator<NextUpdate> Execute(SequenceContext context);
	}
}
