namespace IxteTix
{
}
