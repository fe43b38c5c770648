<?php
$myFavLink='';
