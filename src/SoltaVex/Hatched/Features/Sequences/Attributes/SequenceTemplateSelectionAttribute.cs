/*
 * Field marker with no data, applied to the template GameObject in SetTemplate.
 */
using UnityEngine;

namespace SoltaVex.Hatched.Features.Sequences.Attributes
{
	public class SequenceTemplateSelectionAttribute : PropertyAttribute
	{
	}
}
