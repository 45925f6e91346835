namespace QuanoLix
{
}
