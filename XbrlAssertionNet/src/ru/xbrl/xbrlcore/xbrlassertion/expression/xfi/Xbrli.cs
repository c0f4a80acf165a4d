namespace ru.xbrl.xbrlcore.xbrlassertion.expression.xfi
{
}
