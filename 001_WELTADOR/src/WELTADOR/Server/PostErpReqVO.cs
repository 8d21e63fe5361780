/*
 * Plain data holder with two public string fields and no logic.
 */
namespace WELTADOR.Server
{
    public class PostErpReqVO
    {
        public string detailId;
        public string type;
    }
}
