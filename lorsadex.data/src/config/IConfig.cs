/*
 * Configuration that can write itself to locations supplied by a CDirLORSADEX.
 */
namespace lorsadex.data.config
{
	public interface IConfig
	{
		void Save(CDirLORSADEX DirLORSADEX);
	}
}
