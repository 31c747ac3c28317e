/*
 * Records a ShopId, a Disabled flag and a ProfileUuid under an Id; the empty constructor leaves
 * the strings null, the flag false and Id zero.
 */
namespace Repository.Model
{
    public class Program
    {
        public int Id { get; set; }
        public string ShopId { get; set; }
        public bool Disabled { get; set; }
        public string ProfileUuid { get; set; }

        public Program() {}
        public Program(string shopId, bool disabled, string profileUuid)
        {
            ShopId = shopId;
            Disabled = disabled;
            ProfileUuid = profileUuid;
        }
    }
}
