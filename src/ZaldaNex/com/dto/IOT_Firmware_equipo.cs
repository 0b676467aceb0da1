namespace ZaldaNex.com.dto
{
}
