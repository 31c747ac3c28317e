using System.Text;

namespace NetworkFilter
{
    public class ClientState
    {
        public StringBuilder PipelineInfo { get; } = new StringBuilder();
    }
}
