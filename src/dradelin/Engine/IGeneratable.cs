/*
 * Contract for content that can be generated and cleared, with a flag that reports IsGenerated.
 */
namespace dradelin.Engine
{
	public interface IGeneratable
	{
		void Generate();

		void Clear();

		bool IsGenerated { get; }
	}
}
