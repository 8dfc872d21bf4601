-- Objects that depend on @SysObject, which the MS SQL tool window replaces with the object's name
-- as a quoted literal; Category is the dependent object's kind in words. The column names are
-- quoted so that they keep their case.
SELECT DISTINCT o.name AS "Name",
       CASE o.xtype
           WHEN 'V' THEN 'View'
           WHEN 'TR' THEN 'Trigger'
           WHEN 'P' THEN 'Stored procedure'
           WHEN 'FN' THEN 'Scalar function'
           WHEN 'TF' THEN 'Table function'
           WHEN 'U' THEN 'User table'
       END AS "Category"
FROM dbo.sysdepends d
INNER JOIN dbo.sysobjects o ON o.id = d.id
INNER JOIN dbo.sysobjects r ON r.id = d.depid
WHERE r.name = @SysObject
