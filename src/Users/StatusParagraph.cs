/*
 * One line of a printer's status, as PrinterRow builds them.
 */
namespace CallaVia.PrintClient.Users;

public sealed record StatusParagraph(string Text);
