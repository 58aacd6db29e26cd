-- Routines of the dbo database. Each parameter is named as the code adds it; columns are
-- qualified so that a parameter never hides a column of the same name.
DELIMITER //

DELIMITER ;
