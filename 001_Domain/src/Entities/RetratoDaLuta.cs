namespace Domain.Entities;

public class RetratoDaLuta
{
}
