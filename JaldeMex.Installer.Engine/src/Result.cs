/*
 * Pairs a success flag with an untyped output value, both fixed at construction.
 */
namespace JaldeMex.Installer.Engine
{
    public class Result
    {
        public Result(bool response, object output)
        {
            Response = response;
            Output = output;
        }


        public bool Response { get; }
        public object Output { get; }
    }
}
