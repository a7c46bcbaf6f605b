/*
 * The owner's settings for the lists it shows.
 */
namespace SOLNOTEC.BaseClass
{
    public class CPLLCSettings
    {
        public int coverType { get; set; }
    }
}
