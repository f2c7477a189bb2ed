/*
 * Bundles three DES contexts, and Initialize calls Initialize on each of them in turn.
 */
namespace SBSSH3DES {
    public struct TSSH3DESContext 
    {
        public SBDES.TDESContext Context1;
        public SBDES.TDESContext Context2;
        public SBDES.TDESContext Context3;
        public void Initialize()
        {
            Context1.Initialize();
            Context2.Initialize();
            Context3.Initialize();
        }
    };
}
